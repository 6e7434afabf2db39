/*
 * Tests the plug-in's retry backups. A failing act leaves a numbered folder under
 * PluginTemp/Retry/SampleAction holding a PLUGIN file (the assembly path and type name) and a
 * value file. A retry loop reruns it at the configured interval and deletes the folder once it
 * succeeds. RetrySettings edits the SampleAction plug-in data handed to HostRun, and the optional
 * setup callback plants folders before the host starts. A LOCK file marks a folder in use; the
 * tests check that it is cleared on start and stop, and that pruning skips locked folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CaoSQLExternalTriggerDispatcher;
using Xunit;

namespace Tests
{
    public class RetryTests
    {
        /// <summary>Retry every second, with the given _Retry value.</summary>
        private static Action<XElement> RetrySettings(string retry)
        {
            // The returned callback edits the settings XML given to HostRun; a _Retry of "0" turns
            // retry off, as WithRetryOffAFailedActKeepsNoBackup shows.
            return root =>
            {
                var data = root.Element("PluginData").Element("SampleAction");
                data.Element("_Retry").Value = retry;
                data.Element("_RetryInterval").Value = "1";
            };
        }

        private static string RetryDir(HostRun run) => Path.Combine(run.Dir, "PluginTemp", "Retry", "SampleAction");

        [Fact]
        public void FailedActKeepsBackupThatRetryWritesOnceTheTargetExists()
        {
            using (var run = new HostRun(RetrySettings("1")))
            {
                // CopyToMissing writes 42 to an item that does not exist yet, so the act throws
                // and leaves exactly one backup folder.
                Assert.Throws<InvalidOperationException>(() => run.Fire("CopyToMissing"));
                var backup = Directory.GetDirectories(RetryDir(run)).Single();
                Assert.Equal(new[] { "PLUGIN", "value.xml" }, Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(x => x));
                // Retries keep failing while Missing is absent; between tries the LOCK file goes
                // away but the folder stays.
                Assert.True(HostRun.WaitFor(() => run.Log.Contains("Retry: writing 42 to Line1\\Missing failed")), run.Log);
                Assert.True(HostRun.WaitFor(() => !File.Exists(Path.Combine(backup, "LOCK"))));
                Assert.True(Directory.Exists(backup));
                // Creating the item lets the next retry write the backed-up 42 and delete the
                // folder.
                run.Access.SetValue("Line1", "Missing", 0);
                Assert.True(HostRun.WaitFor(() => !Directory.Exists(backup)), run.Log);
                Assert.Equal(42, run.Value("Line1", "Missing"));
                Assert.Contains("[SampleAction.CopyAction](RETRY)(Thread:", run.Log);
            }
        }

        [Fact]
        public void WithRetryOffAFailedActKeepsNoBackup()
        {
            using (var run = new HostRun(RetrySettings("0")))
            {
                Assert.Throws<InvalidOperationException>(() => run.Fire("CopyToMissing"));
                // Passes whether the retry folder was never created or exists but is empty.
                Assert.False(Directory.Exists(RetryDir(run)) && Directory.EnumerateFileSystemEntries(RetryDir(run)).Any());
            }
        }

        [Fact]
        public void StartUnlocksBackupsThatAPreviousRunLeftLocked()
        {
            string backup = null;
            // The folder is planted before start with a LOCK file, as an interrupted run would
            // leave it; its value file holds an xsi-typed int 5 for Line1\Target.
            using (var run = new HostRun(RetrySettings("1"), dir =>
            {
                backup = Path.Combine(dir, "PluginTemp", "Retry", "SampleAction", "1");
                Directory.CreateDirectory(backup);
                File.WriteAllLines(Path.Combine(backup, "PLUGIN"), new[] { @"Action.Sample\SampleAction.dll", "SampleAction.CopyAction" });
                File.WriteAllText(Path.Combine(backup, "value.xml"), "<CopyBackup><Controller>Line1</Controller><Item>Target</Item><Value xmlns:q=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:type=\"q:int\">5</Value></CopyBackup>");
                File.WriteAllText(Path.Combine(backup, "LOCK"), "");
            }))
            {
                Assert.True(HostRun.WaitFor(() => !Directory.Exists(backup)), run.Log);
                Assert.Equal(5, run.Value("Line1", "Target"));
            }
        }

        [Fact]
        public void StopReleasesTheBackupsStillQueued()
        {
            // Gate and Waiting are static, so they are reset before the host loads
            // BlockingRetryAction from Tests.dll.
            BlockingRetryAction.Gate.Reset();
            BlockingRetryAction.Waiting = 0;
            var run = new HostRun(RetrySettings("1"), dir =>
            {
                for (int i = 1; i <= 5; i++)
                {
                    var backup = Path.Combine(dir, "PluginTemp", "Retry", "SampleAction", i.ToString());
                    Directory.CreateDirectory(backup);
                    // All five backups name BlockingRetryAction, whose Retry blocks until Gate is
                    // set.
                    File.WriteAllLines(Path.Combine(backup, "PLUGIN"), new[] { @"Action.Tests\Tests.dll", "Tests.BlockingRetryAction" });
                }
            });
            // The three workers wait in Retry, so two locked keys stay in the queue.
            Assert.True(HostRun.WaitFor(() => BlockingRetryAction.Waiting == 3), run.Log);
            // The gate opens only after Dispose has begun, so Stop runs while retries are blocked
            // and keys are still queued; afterwards no LOCK file may remain.
            Task.Delay(500).ContinueWith(t => BlockingRetryAction.Gate.Set());
            run.Dispose();
            Assert.Empty(Directory.GetFiles(RetryDir(run), "LOCK", SearchOption.AllDirectories));
        }

        [Fact]
        public void BackupWithoutPluginFileIsNotRetried()
        {
            string backup = null;
            using (var run = new HostRun(RetrySettings("1"), dir =>
            {
                backup = Path.Combine(dir, "PluginTemp", "Retry", "SampleAction", "1");
                Directory.CreateDirectory(backup);
                // There is only a value file and no PLUGIN file: the folder gets locked, as the
                // log shows, but no plug-in runs and the file is kept.
                File.WriteAllText(Path.Combine(backup, "value.xml"), "");
            }))
            {
                Assert.True(HostRun.WaitFor(() => run.Log.Contains("lock 1.")), run.Log);
                // Sleeping past one retry interval gives the loop the chance to run it.
                Thread.Sleep(1500);
                Assert.DoesNotContain("Run plugin", run.Log);
                Assert.True(File.Exists(Path.Combine(backup, "value.xml")));
            }
        }

        [Fact]
        public void MaxFilesPrunesTheOldestUnlockedBackups()
        {
            // Retry is off in the host settings, yet ActWithBackup called directly still writes a
            // folder for each failed act.
            using (var run = new HostRun(RetrySettings("0")))
            {
                var dir = RetryDir(run);
                Action fail = () => { throw new InvalidOperationException(); };
                for (int i = 0; i < 3; i++)
                {
                    // A limit of 0 prunes nothing, so three folders build up.
                    Assert.Throws<InvalidOperationException>(() => RetryBackupFileUtils.ActWithBackup("a.dll", "A", "SampleAction", 0, new NameObjectPairModel("v", "x"), fail));
                }
                // Oldest first; on Linux a folder's creation time reads as its last change.
                var keys = Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(x => x).ToArray();
                // Locking the oldest folder keeps it from being pruned.
                RetryBackupFileUtils.Lock("SampleAction", keys[0]);
                for (int i = 0; i < 3; i++)
                {
                    // Ages the folders to 3, 2 and 1 hours ago in key order, so age agrees with
                    // the sort above.
                    Directory.SetLastWriteTime(Path.Combine(dir, keys[i]), DateTime.Now.AddHours(i - 3));
                }
                // A limit of 2 with a fourth failure: pruning removes the oldest unlocked folder,
                // keys[1], and keeps the locked keys[0], keys[2] and the new folder, which leaves
                // three.
                Assert.Throws<InvalidOperationException>(() => RetryBackupFileUtils.ActWithBackup("a.dll", "A", "SampleAction", 2, new NameObjectPairModel("v", "x"), fail));
                var left = Directory.GetDirectories(dir).Select(Path.GetFileName).ToArray();
                Assert.Equal(3, left.Length);
                Assert.Contains(keys[0], left);
                Assert.DoesNotContain(keys[1], left);
                Assert.Contains(keys[2], left);
            }
        }
    }
}
