/*
 * Tests the API a trigger action sees while the dispatcher runs it. Each test registers a trigger
 * "Api" bound to Tests.ApiAction, assigns the static ApiAction.Body to the code that should run
 * inside the action, and fires the trigger through HostRun. The static fields Body and Type are
 * shared between the test and the action instance the dispatcher creates, so each test sets them
 * before firing. Two tests build ApiAction directly, with no host, to check how it behaves outside
 * a run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CaoSQLExternalTriggerDispatcher;
using CommonHelpers;
using Xunit;

namespace Tests
{
    public class ApiTests
    {
        /// <summary>
        /// Starts a host whose project also has an "Api" trigger for Tests.ApiAction. The optional
        /// edit runs after that trigger is added, so it can also change the new element.
        /// </summary>
        private static HostRun StartWithApiAction(Action<XElement> edit = null)
        {
            return new HostRun(root =>
            {
                DispatchTests.AddTrigger(root, "Api", "Tests.ApiAction");
                edit?.Invoke(root);
            });
        }

        [Fact]
        public void ActionApiReachesTheHost()
        {
            // Type is static and the temporary data theory changes it, so this test sets it
            // explicitly instead of relying on its previous value.
            ApiAction.Type = TriggerActionBase.TemporaryDataTypeEnum.NONE;
            using (var run = StartWithApiAction())
            {
                ApiAction.Body = action =>
                {
                    Assert.Equal(42, action.Get(new GetValueRequest("Line1", "Source", "Value")).Value);
                    // The second request has an empty controller. The log assertion below shows
                    // that its decimal reached the host as a CurrencyWrapper, not as a plain
                    // decimal.
                    Assert.True(action.Put(new PutValueRequest("Line1", "Target", "Value", 1.5m), new PutValueRequest("", "Price", "Value", 2.5m)).All(x => x.Result));
                    Assert.Equal("a + b", action.ParseMacro("a + b"));
                    // The row's item is TempDir. The count query after the run finds that row
                    // under Dir\PluginTemp, which shows that TempDir is that folder.
                    action.ExecuteHistory("insert into history (item, value) values ('" + action.TempDir + "', 1)");
                    action.InfoLog("hello {0}", 1);
                    action.WarnLog(new InvalidOperationException("boom"));
                    action.Bag["k"] = "v";
                    Assert.Equal("Odbc", action.GetCommonConnectionStringInfo("history").Type.ToString());
                    Assert.Equal("public", action.Setting("Db", "History", "Schema"));
                    Assert.Equal("1", action.ProjectData["_Retry"]);
                    var workspace = action.CreateCaoWorkSpace();
                    // The first delete removes the workspace and returns true. The second finds
                    // nothing left to remove and returns false.
                    Assert.True(action.DeleteCaoWorkSpace(workspace));
                    Assert.False(action.DeleteCaoWorkSpace(workspace));
                    var file = Path.Combine(action.TempDir, "tree.xml");
                    var tree = new TreeCollection<string>();
                    tree.Add("a", "1").Add("b", "2");
                    Assert.True(action.SaveXmlEx(file, tree).IsSuccess);
                    // The value of the chained Add ("b", "2") is read back under the node "a"
                    // after the round trip through the XML file.
                    Assert.Equal("2", action.LoadXmlEx<TreeCollection<string>>(file).Data.GetFirst("a")["b"]);
                };
                run.Fire("Api");
                Assert.Equal(1.5m, run.Value("Line1", "Target"));
                Assert.Contains("Price = System.Runtime.InteropServices.CurrencyWrapper", run.Log);
                Assert.Contains("[Info] [Tests.ApiAction][Api] : hello 1", run.Log);
                // The exception passed to WarnLog is expected in the log at Error level, followed
                // by an "hr=0x" code.
                Assert.Contains("[Error] [Tests.ApiAction][Api] : System.InvalidOperationException: boom (hr=0x", run.Log);
                var rows = (ADODB.Recordset)run.Access.HistoryExecute("select count(*) from history where item = '" + Path.Combine(run.Dir, "PluginTemp") + "'");
                Assert.Equal(1L, rows.Fields[0].Value);
                // A second run of the same trigger still sees the value stored in Bag during the
                // first run.
                ApiAction.Body = action => Assert.Equal("v", action.Bag["k"]);
                run.Fire("Api");
            }
        }

        [Fact]
        public void SaveAndLoadXmlOnlyWhileRunning()
        {
            // An action built directly, not created by a running dispatcher, fails both to save
            // and to load XML and has no Bag.
            var action = new ApiAction();
            var file = Path.GetTempFileName();
            Assert.False(action.SaveXmlEx(file, new TreeCollection<string>()).IsSuccess);
            Assert.False(action.LoadXmlEx<TreeCollection<string>>(file).IsSuccess);
            Assert.Null(action.Bag);
        }

        [Theory]
        [InlineData(TriggerActionBase.TemporaryDataTypeEnum.TEXT)]
        [InlineData(TriggerActionBase.TemporaryDataTypeEnum.BINARY)]
        [InlineData(TriggerActionBase.TemporaryDataTypeEnum.XML)]
        public void TemporaryDataCarriesOverToTheNextRun(TriggerActionBase.TemporaryDataTypeEnum type)
        {
            // The finally block puts Type back to NONE, so later tests that do not set it are
            // unaffected.
            ApiAction.Type = type;
            try
            {
                using (var run = StartWithApiAction())
                {
                    // The stored value depends on the type under test: a string for TEXT, a byte
                    // array for BINARY, and a tree with one entry for XML.
                    object first = type == TriggerActionBase.TemporaryDataTypeEnum.TEXT ? "one" : type == TriggerActionBase.TemporaryDataTypeEnum.BINARY ? (object)new byte[] { 1, 2 } : new TreeCollection<string>();
                    (first as TreeCollection<string>)?.Add("count", "1");
                    ApiAction.Body = action => action.Temporary = first;
                    run.Fire("Api");
                    // After the first run, the temporary data is on disk in a file under
                    // PluginTemp named after the trigger id.
                    Assert.True(File.Exists(Path.Combine(run.Dir, "PluginTemp", "Api")));
                    object second = null;
                    ApiAction.Body = action => second = action.Temporary;
                    run.Fire("Api");
                    // For XML, a new tree is read back, so only its content is compared. For the
                    // other types, Assert.Equal compares the string, or the byte array element by
                    // element.
                    if (type == TriggerActionBase.TemporaryDataTypeEnum.XML)
                        Assert.Equal("1", ((TreeCollection<string>)second)["count"]);
                    else
                        Assert.Equal(first, second);
                }
            }
            finally
            {
                ApiAction.Type = TriggerActionBase.TemporaryDataTypeEnum.NONE;
            }
        }

        [Fact]
        public void SplitControllerItemFallsBackToTheTriggerController()
        {
            // A backslash separates the controller from the item. A missing or empty controller
            // falls back to the trigger's controller "Line1". With the second argument true, a
            // bare name is taken as a controller with a null item, and a controller of only spaces
            // also falls back. A null input gives null.
            var action = new ApiAction { TriggerConfig = new TreeCollection<string>() };
            action.TriggerConfig[TriggerConstants._CONFIG_CONTROLLER] = "Line1";
            Assert.Equal(Tuple.Create("C", "I"), action.SplitControllerItem(@"C\I"));
            Assert.Equal(Tuple.Create("Line1", "I"), action.SplitControllerItem("I"));
            Assert.Equal(Tuple.Create("Line1", "I"), action.SplitControllerItem(@"\I"));
            Assert.Equal(Tuple.Create("C", (string)null), action.SplitControllerItem("C", true));
            Assert.Equal(Tuple.Create("Line1", "I"), action.SplitControllerItem(@" \I", true));
            Assert.Null(action.SplitControllerItem(null));
        }

        [Fact]
        public void FormatForAllTakesWidthAndFormat()
        {
            using (var run = StartWithApiAction())
            {
                ApiAction.Body = action =>
                {
                    // "5:0.00" means width 5, then format "0.00", so 1.5 becomes " 1.50" and a
                    // null element stays null. "N2" has no colon and is a format only. "5:" gives
                    // width only, right-aligned. A null format gives each element's plain text,
                    // and a scalar gives a one-element array.
                    Assert.Equal(new[] { " 1.50", null }, action.Format(new object[] { 1.5, null }, "5:0.00"));
                    Assert.Equal(new[] { "1.50" }, action.Format(1.5, "N2"));
                    Assert.Equal(new[] { "   ab" }, action.Format("ab", "5:"));
                    Assert.Equal(new[] { "1", "2" }, action.Format(new[] { 1, 2 }, null));
                };
                run.Fire("Api");
            }
        }
    }
}
