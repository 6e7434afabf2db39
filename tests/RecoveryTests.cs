/*
 * Exercises database auto-recovery end to end. Each test creates a HostRun, writes backup files
 * into its IoTDS/DB folder with VariantDeserializer.Serialize, arms recovery through
 * StartRecovery, and then polls with HostRun.WaitFor until the files disappear. It then checks the
 * resulting rows through ODBC with Row, and the host's log lines. The last test calls
 * RestoreManager directly to check how backup lists are built: from the backup files, or, once a
 * DBInfo folder exists, from count files.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading;
using CaoSQLExternalTriggerDispatcher;
using ORiN2.CAO.Provider.Utility;
using Xunit;

namespace Tests
{
    public class RecoveryTests
    {
        /// <summary>
        /// The recovered table is read back through the PostgreSQL ODBC driver on the local
        /// machine, so these tests need that database to be reachable.
        /// </summary>
        private const string ConnectionString = "Driver={PostgreSQL Unicode};Server=localhost;Database=backend;Uid=backend;Pwd=backend";
        /// <summary>
        /// Shared source of row ids; a fresh random id per test keeps rows left by earlier runs
        /// from matching the assertions on Row.
        /// </summary>
        private static readonly Random Ids = new Random();

        /// <summary>
        /// Recovery scans this folder under the run's own directory; WriteBackup creates it on
        /// demand.
        /// </summary>
        private static string BackupDir(HostRun run) => Path.Combine(run.Dir, "IoTDS", "DB");

        /// <summary>A backup file holding one encoded value per column.</summary>
        private static string WriteBackup(HostRun run, string name, params object[] values)
        {
            // CreateDirectory does nothing when the folder already exists, so a test can write
            // several backups.
            Directory.CreateDirectory(BackupDir(run));
            var path = Path.Combine(BackupDir(run), name);
            using (var file = File.Create(path))
            {
                // Values are written back to back, so position is column: the tests pass id, name,
                // value in that order.
                foreach (var value in values)
                {
                    VariantDeserializer.Serialize(file, value);
                }
            }
            return path;
        }

        /// <summary>
        /// Returns the name and value of the row with the given id, or null when no such row
        /// exists, which InvalidBackupsAreDiscarded relies on.
        /// </summary>
        private static object[] Row(int id)
        {
            using (var connection = new OdbcConnection(ConnectionString))
            using (var command = new OdbcCommand("select name, value from recovered where id = ?", connection))
            {
                command.Parameters.AddWithValue("id", id);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    // Only the first row is read; indexes 0 and 1 follow the select order, name
                    // then value.
                    return reader.Read() ? new[] { reader[0], reader[1] } : null;
                }
            }
        }

        /// <summary>
        /// An interval of 1 keeps recovery cycling fast enough for WaitFor; both settings are set
        /// on DBInfo before InitDBTrigger receives it.
        /// </summary>
        private static void StartRecovery(HostRun run, bool enabled = true)
        {
            run.Project.DBInfo.AutoRecoveryInterval = 1;
            run.Project.DBInfo.IsAutoRecoveryEnabled = enabled;
            run.Dispatcher.InitDBTrigger(run.Project.DBInfo);
        }

        [Fact]
        public void BackupFilesAreInsertedIntoTheTableAndDeleted()
        {
            // The upper bound keeps id + 1 in range: Next returns at most int.MaxValue - 2, so the
            // second backup's id is at most int.MaxValue - 1.
            int id = Ids.Next(1000000, int.MaxValue - 1);
            using (var run = new HostRun())
            {
                var first = WriteBackup(run, "ACT1_1.bak", id, "first", 1.5);
                // The lower-case name and .BAK extension show that matching ignores case; a null
                // and DBNull.Value both end up as DBNull in the row.
                var second = WriteBackup(run, "act1_2.BAK", id + 1, null, DBNull.Value);
                StartRecovery(run);
                Assert.True(HostRun.WaitFor(() => !File.Exists(first) && !File.Exists(second)), run.Log);
                Assert.Equal(new object[] { "first", 1.5 }, Row(id));
                Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, Row(id + 1));
                // One init line for the ACT1 name, and one decrement per processed file, so two
                // files give two decrements.
                Assert.Contains("Execute $CSQ_INIT_BACKUP_COUNT$ on \"Line1\" by the plug-in: ACT1", run.Log);
                Assert.Equal(2, run.Log.Split('\n').Count(x => x.Contains("Execute $CSQ_DECREMENT_BACKUP_COUNT$ on \"Line1\"")));
            }
        }

        [Fact]
        public void InvalidBackupsAreDiscarded()
        {
            int id = Ids.Next(1000000, int.MaxValue - 1);
            using (var run = new HostRun())
            {
                // Three malformed backups: a null id, four values instead of three, and two
                // instead of three. Each is deleted without an insert and logs both the discard
                // message and a decrement.
                var files = new[]
                {
                    WriteBackup(run, "ACT1_1.bak", null, "null id", 1.0),
                    WriteBackup(run, "ACT1_2.bak", id, "too many", 1.0, 2),
                    WriteBackup(run, "ACT1_3.bak", id, "too few"),
                };
                StartRecovery(run);
                Assert.True(HostRun.WaitFor(() => !files.Any(File.Exists)), run.Log);
                Assert.Null(Row(id));
                Assert.Equal(3, run.Log.Split('\n').Count(x => x.Contains("Invalid value detected. Discards the data.")));
                Assert.Equal(3, run.Log.Split('\n').Count(x => x.Contains("Execute $CSQ_DECREMENT_BACKUP_COUNT$")));
            }
        }

        [Fact]
        public void BackupThatCannotBeOpenedYetIsKeptForALaterTry()
        {
            int id = Ids.Next(1000000, int.MaxValue - 1);
            using (var run = new HostRun())
            {
                var file = WriteBackup(run, "ACT1_1.bak", id, "held", 2.0);
                // FileShare.None keeps recovery from opening the file. While the handle is held,
                // the failure is logged and the file stays; after the handle is disposed, a later
                // interval inserts it.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    StartRecovery(run);
                    Assert.True(HostRun.WaitFor(() => run.Log.Contains("Failed:ACT1_1.bak")), run.Log);
                    Assert.True(File.Exists(file));
                }
                Assert.True(HostRun.WaitFor(() => !File.Exists(file)), run.Log);
                Assert.Equal(new object[] { "held", 2.0 }, Row(id));
            }
        }

        [Fact]
        public void DisabledRecoveryStartsNothing()
        {
            using (var run = new HostRun())
            {
                // Id 1 is used because no insert is expected; the sleep spans more than one
                // interval, so an enabled recovery would have had time to start.
                var file = WriteBackup(run, "ACT1_1.bak", 1, "kept", 1.0);
                StartRecovery(run, false);
                Thread.Sleep(1500);
                Assert.True(File.Exists(file));
                Assert.DoesNotContain("Auto rewrite database started", run.Log);
            }
        }

        [Fact]
        public void BackupListsComeFromCountFilesOrFromBackupFiles()
        {
            using (var run = new HostRun())
            {
                // The run directory starts with no backup folder, so there is nothing to report.
                Assert.False(RestoreManager.HasBackup());
                WriteBackup(run, "B_2.bak", 1);
                // The short sleep makes B_2.bak the older write; GetBackupList("B") lists it first
                // and also returns the lower-case b_1.BAK.
                Thread.Sleep(20);
                WriteBackup(run, "b_1.BAK", 1);
                WriteBackup(run, "A_1.bak", 1);
                // A name without an underscore and number does not appear in the info list.
                WriteBackup(run, "Other.bak", 1);
                Assert.True(RestoreManager.HasBackup());
                // Info entries keep the name's case, giving separate B and b entries; ordinal
                // sorting puts upper case first.
                Assert.Equal(new[] { "A:1", "B:1", "b:1" }, RestoreManager.GetBackupInfoList().Select(x => x.Id + ":" + x.Count).OrderBy(x => x, StringComparer.Ordinal));
                Assert.Equal(new[] { "B_2.bak", "b_1.BAK" }, RestoreManager.GetBackupList("B"));

                // Once a DBInfo folder exists, the .bak files still present no longer count as
                // backups until count files are written.
                Directory.CreateDirectory(Path.Combine(BackupDir(run), "DBInfo"));
                Assert.False(RestoreManager.HasBackup());
                // Renaming the count for A twice leaves a single entry with the latest value, 5.
                RestoreManager.RenameCountFile("A", 3);
                RestoreManager.RenameCountFile("A", 5);
                RestoreManager.RenameCountFile("B", 2);
                Assert.True(RestoreManager.HasBackup());
                Assert.Equal(new[] { "A:5", "B:2" }, RestoreManager.GetBackupInfoList().Select(x => x.Id + ":" + x.Count).OrderBy(x => x));
                // Deleting A's count file and its only backup file removes A from both lists.
                RestoreManager.DeleteCountFile("A");
                RestoreManager.DeleteBackupFile("A_1.bak");
                Assert.Equal(new[] { "B:2" }, RestoreManager.GetBackupInfoList().Select(x => x.Id + ":" + x.Count));
                Assert.Empty(RestoreManager.GetBackupList("A"));
            }
        }
    }
}
