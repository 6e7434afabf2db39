/*
 * Drives the local socket server that HostRun starts. Requests go through LocalSocketClient and
 * through raw TcpClient connections that exchange models with SendModel and
 * BaseModel.ReceiveModel. The tests cover value, item, history and command requests answered from
 * the host, and events sent only to connections that registered and only for items the data access
 * allows. They also cover keep-alives that reach unregistered connections too, and the client's
 * timeout, close and reopen behaviour. The last two tests listen on the same port with a bare
 * TcpListener to control exactly what the client receives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using CaoSQLExternalTriggerDispatcher;
using CaoSQLExternalTriggerDispatcher.LocalSocket;
using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;
using Xunit;

namespace Tests
{
    public class SocketTests
    {
        /// <summary>
        /// Appends one Value-property request per item on Line1 to whichever request is passed in,
        /// so a GetValueExRequestModel works the same way; results come back in item order.
        /// </summary>
        private static GetValueResponseModel Get(LocalSocketClient client, GetValueRequestModel request, params string[] items)
        {
            request.ItemList.AddRange(items.Select(x => new GetValueRequestItemModel("Line1", x, "Value")));
            return client.GetValue(request);
        }

        [Fact]
        public void ValuesAndItemsAreServedFromTheHost()
        {
            using (var run = new HostRun())
            using (var client = new LocalSocketClient())
            {
                Assert.Equal("Sample", client.GetProjectName());
                Assert.Equal(new[] { "Line1" }, client.GetControllerNames());
                Assert.Equal(new[] { "Source", "Target" }, client.GetItemNames("Line1"));
                var values = Get(client, new GetValueRequestModel(), "Source", "Nope").ItemList;
                // Source holds 42 in the sample project. Nope does not exist and fails with the
                // host's not-found code, without failing the rest of the request.
                Assert.Equal(new object[] { true, 42, 0 }, new object[] { values[0].IsSuccess, values[0].Value, values[0].HResult });
                Assert.Equal(new object[] { false, Host.DataAccess.E_NOT_FOUND }, new object[] { values[1].IsSuccess, values[1].HResult });

                var put = new PutValueRequestModel();
                put.ItemList.Add(new PutValueRequestItemModel("Line1", "Target", "Value", 2.5m));
                put.ItemList.Add(new PutValueRequestItemModel("Line1", "Nope", "Value", (object)1));
                // Each put item succeeds or fails on its own: Target takes 2.5m while the write to
                // Nope fails.
                Assert.Equal(new[] { true, false }, client.PutValue(put).ItemList.Select(x => x.IsSuccess));
                Assert.Equal(2.5m, run.Value("Line1", "Target"));

                client.AddItem("Line1", new AddItemModel { ItemName = "Added" });
                client.AddItem("Line1", new AddItemModel { ItemName = "Second" });
                // Added items are appended after the project's own items.
                Assert.Equal(new[] { "Source", "Target", "Added", "Second" }, client.GetItemNames("Line1"));
                client.RemoveItem("Line1", "Added");
                // Removing by index 0 after Added is gone drops Source, which leaves Target and
                // Second.
                client.RemoveItem("Line1", 0);
                Assert.Equal(new[] { "Target", "Second" }, client.GetItemNames("Line1"));
            }
        }

        [Fact]
        public void HistoryAndCommandsAreServedFromTheHost()
        {
            using (var run = new HostRun())
            using (var client = new LocalSocketClient())
            {
                // A select comes back as a DataTable with the queried columns; a statement without
                // a result set comes back as null.
                DataTable table = client.HistoryExecute("select item, value from history where id = 1");
                Assert.Equal(new[] { "item", "value" }, table.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
                Assert.Equal(new object[] { "Source", 42.0 }, table.Rows.Cast<DataRow>().Single().ItemArray);
                Assert.Null(client.HistoryExecute("update history set value = 42 where id = 1"));
                Assert.Equal(run.Access.HistoryConnectionString, client.HistoryGetConnectionString());
                Assert.True(client.HistoryIsEnable());
                Assert.Equal(1000, client.HistoryGetMaxCount());
                Assert.Equal("history", client.HistoryGetTableName());

                // The sample host returns Run's arguments unchanged, so the reply equals what was
                // sent.
                Assert.Equal(new object[] { 1, "a" }, client.Execute("Line1", "Run", new object[] { 1, "a" }));
                Assert.Null(client.ExecuteEngine("Restart"));
                client.ControllerSnapshot("Line1");
                client.ControllerStart("Line1");
                client.ControllerStop("Line1");
                client.ItemSnapshot("Line1", "Source");
                // Requests from LocalSocketClient are logged with IoTDS as the caller, and an
                // engine command logs an empty controller name. Controller-level commands log an
                // empty item after the backslash, hence the trailing space.
                Assert.Contains("Execute Restart on \"\" by IoTDS", run.Log);
                foreach (var command in new[] { @"Snapshot on Line1\ ", @"Start on Line1\ ", @"Stop on Line1\ ", @"Snapshot on Line1\Source " })
                {
                    Assert.Contains("Command " + command + "by IoTDS", run.Log);
                }
            }
        }

        [Fact]
        public void ApplicationNameSetOnTheConnectionReachesTheHost()
        {
            using (var run = new HostRun())
            using (var tcp = new TcpClient("127.0.0.1", 5191))
            {
                var stream = tcp.GetStream();
                // The name applies to later requests on this same connection, so the host logs
                // MyApp as the caller instead of IoTDS; the server acknowledges it with an
                // AckModel.
                new SetApplicationNameRequestModel { ApplicationName = "MyApp" }.SendModel(stream);
                Assert.IsType<AckModel>(BaseModel.ReceiveModel(stream));
                new ExecuteRequestModel { ControllerName = "Line1", Command = "Who", Args = null }.SendModel(stream);
                Assert.IsType<ExecuteResponseModel>(BaseModel.ReceiveModel(stream));
                Assert.Contains("Execute Who on \"Line1\" by MyApp", run.Log);
            }
        }

        [Fact]
        public void UnsupportedTypesAndHostErrorsComeBackAsFailuresOnALiveConnection()
        {
            using (var run = new HostRun())
            using (var client = new LocalSocketClient())
            {
                // The plain GetValue reply cannot carry a Guid or a two-dimensional array, so
                // those items fail with the given HRESULT while Source still succeeds; the Ex
                // request returns the array intact.
                run.Access.SetValue("Line1", "Id", Guid.NewGuid());
                run.Access.SetValue("Line1", "Grid", new int[,] { { 1, 2 }, { 3, 4 } });
                var items = Get(client, new GetValueRequestModel(), "Id", "Grid", "Source").ItemList;
                Assert.Equal(new[] { false, false, true }, items.Select(x => x.IsSuccess));
                Assert.Equal(unchecked((int)0x80070057), items[0].HResult);
                Assert.Equal(new int[,] { { 1, 2 }, { 3, 4 } }, Get(client, new GetValueExRequestModel(), "Grid").ItemList[0].Value);

                // A host error surfaces as DataTransfarException, but the connection stays open
                // and the next request still works.
                Assert.Throws<DataTransfarException>(() => client.GetItemNames("NoSuchController"));
                Assert.True(client.IsOpen);
                Assert.Equal("Sample", client.GetProjectName());
            }
        }

        [Fact]
        public void EveryValueTypeRoundTripsOverTheWire()
        {
            var date = new DateTime(2026, 12, 14, 1, 2, 3, DateTimeKind.Utc);
            // Holds one value of each type the wire format handles, including nulls in arrays and
            // nested object arrays; the last two entries are compared by content only.
            var values = new object[]
            {
                null, DBNull.Value, true, (sbyte)-1, (short)-2, -3, -4L, (byte)5, (ushort)6, 7u, 8ul, 9.5f, 10.25, 11.125m, date, "text",
                new[] { "a", null }, new[] { 1, 2 }, new object[] { 1, new object[] { "nested", 2.5m } }, new List<int> { 3, 4 }, new byte[0],
            };
            using (var run = new HostRun())
            using (var client = new LocalSocketClient())
            {
                var echoed = (object[])client.Execute("Line1", "Echo", values);
                Assert.Equal(values.Length, echoed.Length);
                // Values are compared by runtime type as well, so a narrow integer such as sbyte
                // must not come back widened.
                for (int i = 0; i < values.Length - 2; i++)
                {
                    Assert.Equal(values[i], echoed[i]);
                    Assert.Equal(values[i]?.GetType(), echoed[i]?.GetType());
                }
                Assert.Equal(new[] { 3, 4 }, echoed[values.Length - 2]);
                Assert.Equal(new byte[0], echoed[values.Length - 1]);

                var put = new PutValueExRequestModel();
                // The Ex put request carries a three-dimensional double array into Target
                // unchanged.
                put.ItemList.Add(new PutValueRequestItemModel("Line1", "Target", "Value", new double[,,] { { { 1 }, { 2 } } }));
                Assert.True(client.PutValue(put).ItemList.Single().IsSuccess);
                Assert.Equal(new double[,,] { { { 1 }, { 2 } } }, run.Value("Line1", "Target"));
            }
        }

        /// <summary>Hides the item "Secret" from every client, as a host's access rights would.</summary>
        private class HidingProxy : RealProxy
        {
            private readonly IDataAccess _inner;

            public HidingProxy(IDataAccess inner) : base(typeof(IDataAccess))
            {
                _inner = inner;
            }

            /// <summary>
            /// Every IDataAccess call goes through here. IsAccessableObject answers false only when
            /// its third argument is "Secret"; any other call is forwarded to the real data access
            /// by reflection, and its result is wrapped in a ReturnMessage.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var result = call.MethodName == "IsAccessableObject" ? (object)((string)call.Args[2] != "Secret") : call.MethodBase.Invoke(_inner, call.Args);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void EventsReachOnlySubscribersAndAccessibleItems()
        {
            using (var run = new HostRun())
            {
                // The trigger is stopped and restarted so that it picks up the proxied data access
                // from InitInfo.
                run.Dispatcher.TerminateTrigger();
                run.Project.InitInfo.DataAccess = (IDataAccess)new HidingProxy(run.Access).GetTransparentProxy();
                run.Dispatcher.InitTrigger(run.Project.InitInfo);
                using (var subscriber = new LocalSocketClient())
                using (var unsubscribed = new LocalSocketClient())
                {
                    var items = new List<string>();
                    var states = new List<string>();
                    var messages = new List<string>();
                    OnChangeItemEventHandler dropped = (s, e) => messages.Add("dropped");
                    subscriber.OnChangeItem += (s, e) => { lock (items) items.Add(e.ControllerName + "\\" + e.ItemName); };
                    subscriber.OnChangeState += (s, e) => { lock (states) states.Add(e.ControllerName + " " + e.State); };
                    subscriber.OnMessage += (s, e) => { lock (messages) messages.Add(e.Message.Number + " " + e.Message.Description + " " + e.Message.Value); };
                    // Adding and then removing the handler leaves this client unsubscribed; a
                    // stray event would add "dropped" to messages and break the final assertion.
                    unsubscribed.OnChangeItem += dropped;
                    unsubscribed.OnChangeItem -= dropped;

                    // The proxy hides Secret, so of the two item changes only Source should
                    // arrive.
                    run.Dispatcher.SendChangeItem("Line1", "Secret");
                    run.Dispatcher.SendChangeItem("Line1", "Source");
                    run.Dispatcher.SendChangeState("Line1", 2);
                    run.Dispatcher.SendMessage(new CaoSQLMessageEventModel("Line1", DateTime.Now, "hello", "", 7, 1, "Host", "v"));
                    // Waits for the three expected events, then a little longer, so that any extra
                    // event would still reach the lists before they are checked.
                    Assert.True(HostRun.WaitFor(() => items.Count + states.Count + messages.Count >= 3), run.Log);
                    Thread.Sleep(300);
                    Assert.Equal(new[] { "Line1\\Source" }, items);
                    Assert.Equal(new[] { "Line1 2" }, states);
                    Assert.Equal(new[] { "7 hello v" }, messages);
                }
            }
        }

        [Fact]
        public void OnlyRegisteredConnectionsGetEventsAndKeepAlives()
        {
            using (var run = new HostRun())
            using (var silent = new TcpClient("127.0.0.1", 5191))
            using (var listener = new TcpClient("127.0.0.1", 5191))
            using (var client = new LocalSocketClient())
            {
                var stream = listener.GetStream();
                // Only this connection registers for events; silent never sends a request at all.
                new RegistEventRequestModel().SendModel(stream);
                Assert.IsType<AckModel>(BaseModel.ReceiveModel(stream));
                run.Dispatcher.SendChangeState("Line1", 1);
                Assert.IsType<ChangeStateEventModel>(BaseModel.ReceiveModel(stream));
                // Waiting over five seconds lets a keep-alive arrive on each raw connection; the
                // client request afterwards shows the server still answers.
                Thread.Sleep(5500);
                Assert.IsType<KeepAliveModel>(BaseModel.ReceiveModel(stream));
                Assert.Equal("Sample", client.GetProjectName());
                // The silent connection got keep-alives only.
                Assert.IsType<KeepAliveModel>(BaseModel.ReceiveModel(silent.GetStream()));
                // Nothing beyond the keep-alive waits on silent, so the state change was never
                // sent to it.
                Assert.False(silent.GetStream().DataAvailable);
            }
        }

        [Fact]
        public void StopEndsAConnectionThatStoppedReadingEvents()
        {
            var run = new HostRun();
            using (var deaf = new TcpClient())
            {
                // A small receive buffer and 400 messages of 50,000 characters each fill the
                // socket, because the test never reads past the ack.
                deaf.ReceiveBufferSize = 4096;
                deaf.Connect("127.0.0.1", 5191);
                new RegistEventRequestModel().SendModel(deaf.GetStream());
                Assert.IsType<AckModel>(BaseModel.ReceiveModel(deaf.GetStream()));
                var text = new string('x', 50000);
                for (int i = 0; i < 400; i++)
                {
                    run.Dispatcher.SendMessage(new CaoSQLMessageEventModel("Line1", DateTime.Now, text, "", i, 1, "Host", "v"));
                }
                // The event sender fills the socket and blocks in a write.
                Thread.Sleep(1000);
                // Dispose runs on another task, so a stop blocked on the full socket fails the
                // test after ten seconds instead of hanging it.
                Assert.True(Task.Run(() => run.Dispose()).Wait(10000), "Stop hung");
            }
        }

        [Fact]
        public void ClientReportsClosedConnectionsAndReopens()
        {
            var closed = 0;
            // Built with false, the client is connected only by the explicit Open calls once a
            // host is listening.
            using (var client = new LocalSocketClient(false, 5000))
            {
                client.ConnectionClosed += (s, e) => Interlocked.Increment(ref closed);
                using (new HostRun())
                {
                    client.Open();
                    Assert.Equal("Sample", client.GetProjectName());
                }
                // Disposing the host closes the connection: ConnectionClosed fires exactly once,
                // and calls then throw ConnectionClosedException until Open is called again.
                Assert.True(HostRun.WaitFor(() => closed == 1));
                Assert.Throws<ConnectionClosedException>(() => client.GetProjectName());
                using (new HostRun())
                {
                    client.Open();
                    Assert.Equal("Sample", client.GetProjectName());
                }
            }
        }

        [Fact]
        public void ClientTimesOutWhenNoReplyComes()
        {
            // The listener accepts connections into its backlog but never replies, so the client's
            // timeout is what ends the request.
            var listener = new TcpListener(IPAddress.Loopback, 5191);
            listener.Start();
            try
            {
                var closed = false;
                using (var client = new LocalSocketClient(300))
                {
                    client.ConnectionClosed += (s, e) => closed = true;
                    // A timeout also closes the connection: ConnectionClosed has fired and IsOpen
                    // is false by the time the exception reaches the caller.
                    Assert.Throws<TimeoutException>(() => client.GetProjectName());
                    Assert.True(closed);
                    Assert.False(client.IsOpen);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void DisconnectReturnsWhileRepliesKeepArriving()
        {
            var listener = new TcpListener(IPAddress.Loopback, 5191);
            listener.Start();
            // Server thread that accepts each connection and floods it with project-name replies
            // without ever reading a request; both threads end quietly on any exception once the
            // listener stops.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var stream = listener.AcceptTcpClient().GetStream();
                        new Thread(() =>
                        {
                            try
                            {
                                while (true) new GetProjectNameResponseModel("Sample").SendModel(stream);
                            }
                            catch (Exception)
                            {
                            }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                // A hundred rounds of connecting and then disconnecting while replies keep
                // arriving; each Disconnect must return within five seconds.
                for (int i = 0; i < 100; i++)
                {
                    var client = new LocalSocketClient();
                    Thread.Sleep(5);
                    Assert.True(Task.Run(() => client.Disconnect()).Wait(5000), "Disconnect hung at " + i);
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
