/*
 * Runs the dispatcher end to end on the sample project: start and terminate, synchronous and
 * asynchronous dispatch, reset, lookup of the action class, passing of settings, failing actions,
 * auto release, and a full queue. Each test opens a HostRun, which initialises the triggers, and
 * disposes it, which terminates them; in between it fires triggers by id. Results are checked
 * through the host log, controller values, and the static RecordingAction.Calls and Instances
 * lists. Calls holds entries such as "RecordingAction.Start:ByConfig". These static lists keep
 * growing across tests, so tests that read them use trigger ids of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;
using CaoSQLExternalTriggerDispatcher;
using Xunit;

namespace Tests
{
    public class DispatchTests
    {
        /// <summary>Adds a trigger of the given action to the project file.</summary>
        internal static void AddTrigger(XElement root, string id, string fullName, params string[] settings)
        {
            // Every added trigger loads from Action.Tests\Tests.dll, uses controller Line1 and
            // takes its id as its description. The settings are read as name and value pairs, each
            // becoming a child element, so an odd count throws.
            var trigger = new XElement("Trigger", new XAttribute("Id", id), new XAttribute("FullName", fullName),
                new XAttribute("File", @"Action.Tests\Tests.dll"), new XAttribute("Controller", "Line1"), new XAttribute("Description", id));
            for (int i = 0; i < settings.Length; i += 2)
            {
                trigger.Add(new XElement(settings[i], settings[i + 1]));
            }
            root.Add(trigger);
        }

        private static string[] CallsOf(string id)
        {
            // The match is on the exact suffix, so CallsOf("Kept") does not pick up ":KeptTillEnd"
            // entries.
            return RecordingAction.Calls.Where(x => x.EndsWith(":" + id)).ToArray();
        }

        [Fact]
        public void StartPreloadsActionsAndListensStopEndsAllAndRunsLastAction()
        {
            // The counter is read before start, so the assertion below shows that starting the
            // host runs the temp cleaner.
            int cleanRuns = TempCleaner.Runs;
            // The run is created outside the using statement so its log can still be read after
            // Dispose.
            var run = new HostRun();
            using (run)
            {
                Assert.True(TempCleaner.Runs > cleanRuns);
                run.Fire("Copy");
                using (var client = new TcpClient())
                {
                    // While the host runs, a connection to port 5191 succeeds.
                    client.Connect("127.0.0.1", 5191);
                }
                // The last action runs only on stop, so it is absent before Dispose and present
                // after it.
                Assert.DoesNotContain("LastAction", run.Log);
            }
            Assert.Contains("[SampleAction.CopyAction][copy Source to Target] : LastAction", run.Log);
            Assert.Contains("Trigger Action thread stopped.", run.Log);
            Assert.Contains("Retry task thread stopped.", run.Log);
            using (var client = new TcpClient())
            {
                // After termination nothing listens on the port any more.
                Assert.Throws<SocketException>(() => client.Connect("127.0.0.1", 5191));
            }
        }

        [Fact]
        public void SynchronousDispatchRunsPreActionStartStopInOrder()
        {
            using (var run = new HostRun())
            {
                run.Access.SetValue("Line1", "Source", 7);
                run.Fire("Copy");
                Assert.Equal(7, run.Value("Line1", "Target"));
                var log = run.Log;
                // The positions of the three markers must be ascending, which proves PreAction,
                // then Start, then Stop. The log is passed as the failure message.
                int pre = log.IndexOf("] : PreAction"), start = log.IndexOf("] : Start: copied 7"), stop = log.IndexOf("] : Stop");
                Assert.True(pre >= 0 && pre < start && start < stop, log);
            }
        }

        [Fact]
        public void AsynchronousDispatchRunsOnWorkerPublishesQueueAndRecordsTimings()
        {
            using (var run = new HostRun())
            {
                // Measurement is switched on before firing, so both asynchronous runs get a timing
                // entry.
                run.Dispatcher.StartMeasureAsyncTrigger();
                run.Access.SetValue("Line1", "Source", 9);
                run.Fire("AsyncCopy");
                run.Fire("AsyncCopy");
                // The two runs finish on a worker, so the test polls until both entries have an
                // end time.
                Assert.True(HostRun.WaitFor(() => run.Dispatcher.GetAsyncPerformanceList("AsyncCopy")?.Count(x => x.EndTime != 0) == 2), run.Log);
                // The sequence numbers are 1 and 2 from HostRun's two Fire calls. They are sorted
                // because the workers can finish in either order.
                Assert.Equal(new uint[] { 1, 2 }, run.Dispatcher.GetAsyncPerformanceList("AsyncCopy").Select(x => x.ExecuteSequenceNo).OrderBy(x => x));
                Assert.Equal(9, run.Value("Line1", "Target"));
                Assert.Contains("$CSQ_ASYNC_QUEUE_COUNT$ = ", run.Log);
                Assert.Matches(@"\[copy on a worker\]\(Thread:\d\) : Start", run.Log);
            }
        }

        [Fact]
        public void ResetCallsEveryResetActionAndEmptiesTheBag()
        {
            using (var run = new HostRun())
            {
                // After two runs the bag holds 2 entries.
                run.Fire("Copy");
                run.Fire("Copy");
                Assert.Contains("2 in the bag", run.Log);
                run.Dispatcher.ResetTrigger("Copy");
                Assert.Contains("] : ResetAction Copy", run.Log);
                run.Fire("Copy");
                // After ResetTrigger, the temporary data count goes on to 3 while the bag starts
                // again from 1.
                Assert.Contains("3 in temporary data, 1 in the bag", run.Log);
            }
        }

        [Fact]
        public void UnknownActionRunsNothing()
        {
            using (var run = new HostRun())
            {
                // An id that no trigger has dispatches nothing: the call returns 0 and no
                // PreAction is logged.
                Assert.Equal(0, run.Dispatcher.DispatchTrigger(run.Project.CreateConfigData("Unknown", 1)));
                Assert.DoesNotContain("PreAction", run.Log);
            }
        }

        [Fact]
        public void LookupTakesTriggerActionFullNameThenFullNameThenAltNames()
        {
            using (var run = new HostRun(root =>
            {
                // Lookup order: ByConfig's _TriggerActionFullName names RecordingAction and wins
                // over FullName. ByFullName's setting names no class, so FullName's OtherAction is
                // used. ByAltName's FullName is an alternative name that resolves to
                // RecordingAction.
                AddTrigger(root, "ByConfig", "Tests.OtherAction", "_TriggerActionFullName", "Tests.RecordingAction");
                AddTrigger(root, "ByFullName", "Tests.OtherAction", "_TriggerActionFullName", "No.Such");
                AddTrigger(root, "ByAltName", "Recording.Alt");
            }))
            {
                run.Fire("ByConfig");
                run.Fire("ByFullName");
                run.Fire("ByAltName");
                // Index 1 is taken because entry 0 of each trigger is its PreAction call.
                Assert.Equal("RecordingAction.Start:ByConfig", CallsOf("ByConfig")[1]);
                Assert.Equal("OtherAction.Start:ByFullName", CallsOf("ByFullName")[1]);
                Assert.Equal("RecordingAction.Start:ByAltName", CallsOf("ByAltName")[1]);
            }
        }

        [Fact]
        public void ASettingWithAnEmptyValueKeepsItsChildSettings()
        {
            using (var run = new HostRun(root => AddTrigger(root, "Grouped", "Tests.RecordingAction")))
            {
                var data = run.Project.CreateConfigData("Grouped", 1);
                // The group setting has an empty value but a child. The assertion shows that the
                // child still reaches the action's TriggerConfig, nested under "Group".
                var group = new PluginConfigInfo { Key = "Group", Value = "" };
                group.DataMap["Child"] = new List<PluginConfigInfo> { new PluginConfigInfo { Key = "Child", Value = "1" } };
                data.DataMap["Group"] = new List<PluginConfigInfo> { group };
                run.Dispatcher.DispatchTrigger(data);
                Assert.Equal("1", RecordingAction.Instances.Last(x => x.TriggerId == "Grouped").TriggerConfig.GetFirst("Group")["Child"]);
            }
        }

        [Fact]
        public void ThrowingPreActionOrStartRemovesTheTrigger()
        {
            using (var run = new HostRun(root =>
            {
                // The Throw setting names the step that throws. AutoRelease 0 keeps a successful
                // run alive, so only the failure can end these triggers.
                AddTrigger(root, "PreFails", "Tests.RecordingAction", "Throw", "PreAction", "AutoRelease", "0");
                AddTrigger(root, "StartFails", "Tests.RecordingAction", "Throw", "Start", "AutoRelease", "0");
            }))
            {
                // The exception from the action propagates out of DispatchTrigger to the caller.
                Assert.Throws<InvalidOperationException>(() => run.Fire("PreFails"));
                Assert.Throws<InvalidOperationException>(() => run.Fire("StartFails"));
            }
            // Removed at once: Terminate's stop of all live triggers does not stop them again.
            Assert.Equal(new[] { "RecordingAction.PreAction:PreFails", "RecordingAction.Stop:PreFails" }, CallsOf("PreFails"));
            Assert.Equal(new[] { "RecordingAction.PreAction:StartFails", "RecordingAction.Start:StartFails", "RecordingAction.Stop:StartFails" }, CallsOf("StartFails"));
        }

        [Fact]
        public void WithoutAutoReleaseTheTriggerLivesUntilRelease()
        {
            using (var run = new HostRun(root =>
            {
                // With AutoRelease 0, a trigger outlives its run and stops only when released or
                // when the host terminates.
                AddTrigger(root, "Kept", "Tests.RecordingAction", "AutoRelease", "0");
                AddTrigger(root, "KeptTillEnd", "Tests.RecordingAction", "AutoRelease", "0");
            }))
            {
                run.Fire("Kept");
                run.Fire("KeptTillEnd");
                Assert.DoesNotContain("RecordingAction.Stop:Kept", CallsOf("Kept"));
                // Releasing "Kept" stops it at once, while "KeptTillEnd" keeps running.
                RecordingAction.Instances.First(x => x.TriggerId == "Kept").ReleaseNow();
                Assert.Equal("RecordingAction.Stop:Kept", CallsOf("Kept").Last());
                Assert.DoesNotContain("RecordingAction.Stop:KeptTillEnd", CallsOf("KeptTillEnd"));
            }
            // "Kept" was already released, so termination does not stop it a second time.
            // Termination does stop "KeptTillEnd".
            Assert.Equal(1, CallsOf("Kept").Count(x => x.Contains(".Stop:")));
            Assert.Equal("RecordingAction.Stop:KeptTillEnd", CallsOf("KeptTillEnd").Last());
        }

        [Fact]
        public void FullAsyncQueueDeletesTheTrigger()
        {
            using (var run = new HostRun(root => AddTrigger(root, "Queued", "Tests.RecordingAction", "_Async", "1")))
            {
                // The queue size is changed between stopping and restarting the async thread, so
                // the restarted thread takes the size of 0.
                AsyncThread.Stop();
                GlobalData.TriggerActionQueueSize = 0;
                AsyncThread.Start();
                run.Fire("Queued");
                // With no room in the queue, the trigger gets PreAction and then Stop but never
                // Start, and the log reports the full queue.
                Assert.Equal(new[] { "RecordingAction.PreAction:Queued", "RecordingAction.Stop:Queued" }, CallsOf("Queued"));
                Assert.Contains("queue was full", run.Log);
            }
        }
    }
}
