/*
 * Runs a pool of long-running worker tasks that retry trigger actions saved as backup files.
 * SetData asks RetryBackupFileUtils for locked keys under a backup directory and queues
 * (directory, key) pairs up to a size limit, unlocking the rest. Each worker takes a pair, loads
 * the plugin name, command and file list, and calls TriggerActionEntrance.Retry; the backup is
 * deleted on success and unlocked otherwise. Start must run before SetData, which ignores input
 * while no workers exist. Stop cancels and waits for the workers, then unlocks every key still
 * queued so a later Start can pick them up.
 */
using CommonHelpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CaoSQLExternalTriggerDispatcher
{
    internal class RetryThread
    {
        #region Private Fields

        /// <summary>
        /// Each entry pairs a worker's cancellation source with its task, so Stop can cancel, wait
        /// on and dispose each one.
        /// </summary>
        private static List<Tuple<CancellationTokenSource, Task>> m_taskList = new List<Tuple<CancellationTokenSource, Task>>();
        /// <summary>
        /// Copied from GlobalData by Start; with a value of zero or less, SetData unlocks every key
        /// instead of queuing it.
        /// </summary>
        private static int m_maxQueueSize;
        /// <summary>
        /// Item1 is the backup directory and Item2 the key; all workers share this queue without
        /// taking m_lock.
        /// </summary>
        private static ConcurrentQueue<Tuple<string, string>> m_triggerQueue = new ConcurrentQueue<Tuple<string, string>>();
        private static object m_lock = new object();

        #endregion Private Fields

        #region Properties

        /// <summary>
        /// Stays false when the configured thread count is zero, so SetData then drops every call.
        /// </summary>
        internal static bool IsThreadWorking
        {
            get
            {
                lock (m_lock)
                {
                    return m_taskList.Count > 0;
                }
            }
        }

        #endregion Properties

        #region Methods

        internal static void Start()
        {
            lock (m_lock)
            {
                // Stopping first keeps a repeated Start from leaving old workers running beside
                // the new ones; Stop takes m_lock again, which succeeds because C# locks are
                // re-entrant on the same thread.
                Stop();
                m_maxQueueSize = GlobalData.RetryActionQueueSize;
                int threadCount = GlobalData.RetryActionThreadCount;

                for (int i = 0; i < threadCount; i++)
                {
                    Task task = null;
                    var cs = new CancellationTokenSource();

                    // The loop index i is passed as task state and reaches Retry as the task
                    // number.
                    task = new Task((taskNumber) =>
                        {
                            Utility.InitCurrentThreadCulture();

                            while (true)
                            {
                                // Cancellation ends the loop by throwing, so the task finishes
                                // canceled and Stop's Wait sees an AggregateException.
                                cs.Token.ThrowIfCancellationRequested();

                                Tuple<string, string> backupPair = null;

                                // Another worker may take the item between the count check and
                                // TryDequeue; backupPair then stays null and this pass only
                                // sleeps.
                                if (m_triggerQueue.Count > 0)
                                {
                                    try
                                    {
                                        m_triggerQueue.TryDequeue(out backupPair);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utility.DebugLog(ex.ToString());
                                    }
                                }

                                if (backupPair != null)
                                {
                                    // When Get returns null nothing runs, and this key is neither
                                    // deleted nor unlocked here.
                                    var data = RetryBackupFileUtils.Get(backupPair.Item1, backupPair.Item2);

                                    if (data != null)
                                    {
                                        var dllName = data.Item1;
                                        var commandString = data.Item2;
                                        var fileInfoArray = data.Item3;
                                        string triggerKey = backupPair.Item2;

                                        try
                                        {
                                            Utility.DebugLog("Run plugin {0} {1}. The key is {2}", dllName, commandString, triggerKey);

                                            if (TriggerActionEntrance.Retry(
                                                dllName,
                                                commandString,
                                                fileInfoArray,
                                                (int)taskNumber))
                                            {
                                                Utility.DebugLog("Succeeded {0} {1}. The key is {2}", dllName, commandString, triggerKey);

                                                // Deleting the backup keeps this key from being
                                                // found and queued again.
                                                RetryBackupFileUtils.Delete(backupPair.Item1, triggerKey);
                                            }
                                            else
                                            {
                                                Utility.DebugLog("Failed {0} {1}. The key is {2}", dllName, commandString, triggerKey);

                                                // Unlocking lets a later SetData lookup return this
                                                // key for another attempt.
                                                RetryBackupFileUtils.Unlock(backupPair.Item1, triggerKey);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Utility.ErrorLog(ex);

                                            // Unlock failures are swallowed so one bad key cannot
                                            // end the worker loop.
                                            try
                                            {
                                                RetryBackupFileUtils.Unlock(backupPair.Item1, triggerKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }

                                // The sleep runs on every pass, including passes that processed an
                                // item.
                                Thread.Sleep(1); // for no CPU load
                            }
                        }, i, cs.Token, TaskCreationOptions.LongRunning);

                    m_taskList.Add(new Tuple<CancellationTokenSource, Task>(cs, task));

                    task.Start();
                }
            }
        }

        internal static void SetData(string backupDir)
        {
            if (!IsThreadWorking)
                return;

            // The returned keys are locked, so each one must be either queued or unlocked below.
            var keys = RetryBackupFileUtils.GetRetryBackupKeysWithLock(backupDir);
            bool queueFull = false;

            if (!CommonUtils.IsListNullOrEmpty(keys))
            {
                foreach (var key in keys)
                {
                    // Example: limit 100, 98 queued, 5 new keys: the first two are queued and the
                    // other three unlocked.
                    if (m_triggerQueue.Count < m_maxQueueSize)
                    {
                        m_triggerQueue.Enqueue(new Tuple<string, string>(backupDir, key));
                    }
                    else
                    {
                        queueFull = true;
                        RetryBackupFileUtils.Unlock(backupDir, key);
                    }
                }
            }

            if (queueFull)
            {
                // Logged once per call, however many keys were turned away.
                Utility.DebugLog("Retry action queue full!");
            }
        }

        internal static void Stop()
        {
            lock (m_lock)
            {
                try
                {
                    Parallel.ForEach(m_taskList, (task) =>
                        {
                            try
                            {
                                Utility.InitCurrentThreadCulture();

                                task.Item1.Cancel(true);
                                // Wait returns only after the worker reaches its token check, so a
                                // retry in progress finishes first.
                                task.Item2.Wait();
                            }
                            catch (AggregateException)
                            {
                                // Thread finished
                                Utility.DebugLog("Retry task thread stopped.");
                            }
                            catch (Exception ex)
                            {
                                Utility.ErrorLog(ex);
                            }
                            finally
                            {
                                try
                                {
                                    // Disposal runs whether Wait succeeded or threw, and its
                                    // errors are ignored.
                                    task.Item1.Dispose();
                                }
                                catch
                                {
                                }
                            }
                        });

                    m_taskList.Clear();
                    // Queued keys were locked by the lookup, so they are released for a later start.
                    Tuple<string, string> backupPair;
                    while (m_triggerQueue.TryDequeue(out backupPair))
                    {
                        RetryBackupFileUtils.Unlock(backupPair.Item1, backupPair.Item2);
                    }
                }
                catch (Exception ex)
                {
                    // The queue and task list are changed under the same lock as Start, so no new
                    // workers appear while this runs.
                    Utility.ErrorLog(ex);
                }
            }
        }

        #endregion Methods
    }
}
