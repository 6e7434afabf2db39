/*
 * Runs a pool of worker threads that replay backed-up rows into databases, one action ID at a
 * time. SetData, driven by the timer, finds each configured DBConfigInfo whose action ID has
 * backups. It puts that entry in a shared queue and records the ID in a busy list. Workers take
 * entries off the queue, restore every backup file for that ID through RestoreManager, then drop
 * the ID from the busy list so a later SetData can queue it again. Init sets the targets and pause
 * before Start, and SetData queues nothing until Start has created workers; Stop cancels and joins
 * every worker and empties the task list, queue and busy list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Resources;
using CaoSQLExternalTriggerDispatcher;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// データベース再登録を行うためのスレッドハンドラです。
    /// </summary>
    class AutoDBRecoveryThread
    {
        #region テンポラリ変数
        /// <summary>
        /// データベースの再登録を行うためのThreadのリスト
        /// </summary>
        private static List<Tuple<CancellationTokenSource, Task>> m_taskList = new List<Tuple<CancellationTokenSource, Task>>();

        /// <summary>
        /// Entries waiting for a worker, read and written only while m_queueLock is held. The
        /// duplicate check in SetData compares entries by reference, because DBConfigInfo does not
        /// override equality.
        /// </summary>
        private static Queue<DBConfigInfo> m_triggerQueue = new Queue<DBConfigInfo>();

        /// <summary>
        /// Guards m_triggerQueue. SetData takes it before m_actionIDListLock, and no code here
        /// holds both locks in the opposite order.
        /// </summary>
        private static object m_queueLock = new object();
        /// <summary>
        /// Guards m_taskList and serialises Start, Stop and IsThreadWorking. Monitor is reentrant,
        /// so Start can call IsThreadWorking and Stop while it already holds this lock.
        /// </summary>
        private static object m_lock = new object();
        /// <summary>
        /// Guards m_actionIDList; AddActionID and RemoveActionID take it on their own, and SetData
        /// takes it nested inside m_queueLock.
        /// </summary>
        private static object m_actionIDListLock = new object();
        #endregion
        #region プロパティ

        /// <summary>
        /// 動作中のThreadがあるかどうかを取得します。</summary>
        internal static bool IsThreadWorking
        {
            // True whenever the task list is non-empty, even if a worker has already ended with an
            // error, because only Stop empties the list.
            get
            {
                bool lockTaken = false;
                bool result;
                try
                {
                    Monitor.Enter(m_lock, ref lockTaken);
                    result = m_taskList.Count > 0;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(m_lock);
                    }
                }
                return result;
            }
        }
        #endregion

        #region public members
        
        /// <summary>
        /// Targets scanned by SetData. The list starts empty, and Init replaces it only with a
        /// non-null, non-empty list.
        /// </summary>
        private static List<DBConfigInfo> m_targetList = new List<DBConfigInfo>();
        /// <summary>
        /// Action IDs that are queued or being restored. SetData skips any ID found here, so an ID
        /// is not queued again while an earlier entry for it is waiting or in progress.
        /// </summary>
        private static List<string> m_actionIDList = new List<string>();

        /// <summary>
        /// 処理中のアクションIDを追加します。</summary>
        /// <param name="actionId">アクションID</param>
        internal static void AddActionID(string actionId)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(m_actionIDListLock, ref lockTaken);
                // Duplicate adds are ignored, so one RemoveActionID call is enough to release an
                // ID.
                if (!m_actionIDList.Contains(actionId))
                {
                    m_actionIDList.Add(actionId);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_actionIDListLock);
                }
            }
        }

        /// <summary>
        /// Workers call this after they finish an action ID or fail to initialise it, which makes
        /// the ID eligible for SetData again. Removing an ID that is not in the list does nothing.
        /// </summary>
        internal static void RemoveActionID(string actionID)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(m_actionIDListLock, ref lockTaken);
                if (m_actionIDList.Contains(actionID))
                {
                    m_actionIDList.Remove(actionID);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_actionIDListLock);
                }
            }
        }
        #endregion

        /// <summary>
        /// Pause in milliseconds passed to Thread.Sleep after each backup file; a value of 0 only
        /// yields the time slice.
        /// </summary>
        private static int m_insertInterval = 0;

        /// <summary>
        /// A null or empty list keeps the previous targets, while the interval is always
        /// overwritten. For example, Init(null, 50) keeps the old targets and sets a 50 ms pause.
        /// </summary>
        internal static void Init(List<DBConfigInfo> targetList, int insertInterval = 0)
        {
            if (targetList != null
                && targetList.Count > 0)
            {
                m_targetList = targetList;
            }
            m_insertInterval = insertInterval;
        }

        internal static void Start()
        {

            bool lockTaken = false;
            try
            {
                Monitor.Enter(m_lock, ref lockTaken);
                // When workers already exist, they are stopped first, which also clears the queue
                // and busy list. The reentrant m_lock lets Stop run here.
                if (IsThreadWorking)
                {
                    Stop();
                }
                
                // Creates one worker per configured count. A count of 0 or less creates none,
                // which leaves IsThreadWorking false so SetData queues nothing.
                int threadCount = GlobalData.AutoDBRecoveryThreadCount;
                for (int i = 0; i < threadCount; i++)
                {
                    Task task = null;
                    // Each worker has its own token source, so Stop can cancel and dispose them
                    // one by one.
                    CancellationTokenSource cs = new CancellationTokenSource();
                    task = AutoDBRecoveryThread.StartMTATask(() =>
                    {
                        Utility.InitCurrentThreadCulture();

                        while (true)
                        {
                            // Cancellation raises an OperationCanceledException that leaves the
                            // loop. StartMTATask turns it into a faulted task, which Stop sees as
                            // an AggregateException.
                            cs.Token.ThrowIfCancellationRequested();

                            DBConfigInfo actionInfo = null;
                            bool localLockTaken = false;
                            try
                            {
                                // The lock covers only the dequeue and not the restore, so other
                                // workers can take the next entry in the meantime.
                                Monitor.Enter(m_queueLock, ref localLockTaken);
                                if (m_triggerQueue.Count > 0)
                                {
                                    try
                                    {
                                        actionInfo = m_triggerQueue.Dequeue();
                                        Utility.DebugLog("Dequeue actionID={0}", actionInfo.ActionID);
                                    }
                                    catch (Exception err)
                                    {
                                        Utility.DebugLog(err.ToString());
                                    }
                                }
                            }
                            finally
                            {
                                if (localLockTaken)
                                {
                                    Monitor.Exit(m_queueLock);
                                }
                            }
                            // An entry with an empty action ID is dropped with no restore and no
                            // change to the busy list.
                            if (actionInfo != null
                                && !String.IsNullOrEmpty(actionInfo.ActionID))
                            {
                                // The using block disposes the manager however the block exits,
                                // including cancellation thrown from the file loop.
                                using (RestoreManager mgr = new RestoreManager(actionInfo.ConnectionString, actionInfo.TableName, actionInfo.ColumnNameList))
                                {
                                    string[] files = null;
                                    try
                                    {
                                        // Initialize must succeed before backup files are listed.
                                        // If either call fails, the ID is released from the busy
                                        // list so a later timer tick can queue it again.
                                        mgr.Initialize();
                                        files = RestoreManager.GetBackupList(actionInfo.ActionID);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utility.ErrorLog((uint)TriggerErrorCode.AUTO_DB_RECOVERY_INIT, string.Format("{0}:{1}\r\n{2}", "AutoDBRecoveryThread.Start", ex.Message, ex.ToString()));
                                        mgr.Dispose();
                                        RemoveActionID(actionInfo.ActionID);
                                        continue;
                                    }
                                    // Files are restored in the order GetBackupList returns them.
                                    foreach (string file in files)
                                    {
                                        // This check runs before each file and outside the
                                        // per-file try, so the catch-all below cannot swallow
                                        // cancellation; a file that has started runs to the end
                                        // first.
                                        cs.Token.ThrowIfCancellationRequested();
                                        try
                                        {
                                            Utility.DebugLog("Start:{0}", file);

                                            // Initialize control of backup count.
                                            // If an error occurs in control processing, perform subsequent processing.
                                            try
                                            {
                                                Utility.DataAccessInterface.Execute(actionInfo.ControllerName, "$CSQ_INIT_BACKUP_COUNT$", actionInfo.ActionID);
                                            }
                                            catch
                                            {
                                            }

                                            // If Restore throws, the decrement that follows is
                                            // skipped, and the matching catch below decides
                                            // whether the count is still lowered.
                                            mgr.Restore(file);

                                            // Decrement control of backup count.
                                            // If an error occurs in control processing, perform subsequent processing.
                                            try
                                            {
                                                Utility.DataAccessInterface.Execute(actionInfo.ControllerName, "$CSQ_DECREMENT_BACKUP_COUNT$", actionInfo.ActionID);
                                            }
                                            catch
                                            {
                                            }

                                            Utility.DebugLog("Success:{0}", file);
                                        }
                                        catch (DataDiscardException)
                                        {
                                            // Decrement control of backup count.
                                            // If an error occurs in control processing, perform subsequent processing.
                                            try
                                            {
                                                // A file rejected as invalid counts as consumed, so
                                                // the count drops just as after a success. Only the
                                                // generic catch leaves the count unchanged.
                                                Utility.DataAccessInterface.Execute(actionInfo.ControllerName, "$CSQ_DECREMENT_BACKUP_COUNT$", actionInfo.ActionID);
                                            }
                                            catch
                                            {
                                            }
                                            Utility.InfoLog("AutoDBRecoveryThread.Start:Invalid value detected. Discards the data.\n");
                                        }
                                        catch (ColumnMismatchException)
                                        {
                                            // Decrement control of backup count.
                                            // If an error occurs in control processing, perform subsequent processing.
                                            try
                                            {
                                                Utility.DataAccessInterface.Execute(actionInfo.ControllerName, "$CSQ_DECREMENT_BACKUP_COUNT$", actionInfo.ActionID);
                                            }
                                            catch
                                            {
                                            }

                                            Utility.InfoLog("AutoDBRecoveryThread.Start:Invalid value detected. Discards the data.\n");
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any other failure is logged, the count is not
                                            // decremented, and the loop moves on to the next file
                                            // without retrying this one.
                                            Utility.DebugLog("Failed:{0}", file);
                                            Utility.ErrorLog((uint)TriggerErrorCode.AUTO_DB_RECOVERY, string.Format("{0}:{1}\r\n{2}", "AutoDBRecoveryThread.Start", ex.Message, ex.ToString()));
                                        }
                                        // Runs after every file, whether it succeeded or failed,
                                        // so restores are spaced at least m_insertInterval apart
                                        // per worker.
                                        Thread.Sleep(m_insertInterval);
                                    }
                                    // Reached once every file has been attempted. Releasing the ID
                                    // lets the next SetData queue it again if backups remain.
                                    RemoveActionID(actionInfo.ActionID);
                                }
                            }
                            // A short pause keeps idle workers that poll an empty queue from
                            // spinning at full CPU.
                            Thread.Sleep(1);
                        }
                    });
                    // The task is added while m_lock is held, so IsThreadWorking counts it at
                    // once.
                    m_taskList.Add(new Tuple<CancellationTokenSource,Task>(cs, task));
                    Utility.DebugLog("Auto rewrite database task started.");
                }

                Utility.InfoLog("AutoDBRecoveryThread.Start:Auto rewrite database started.");
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_lock);
                }
            }
        }

        /// <summary>
        /// リストアイテムをQueueに格納する。
        /// </summary>
        internal static void SetData()
        {

            // Nothing is queued while no workers exist, so backups found by the timer wait until
            // Start runs.
            if (!IsThreadWorking)
            {
            }
            else
            {
                // The backup list is fetched once per call, and each target's ActionID is matched
                // against the backup Ids.
                RestoreManager.BackupInfo[] backupInfoList = RestoreManager.GetBackupInfoList();
                if (backupInfoList != null
                    && backupInfoList.Length > 0)
                {
                    foreach (DBConfigInfo actionInfo in m_targetList)
                    {
                        if (backupInfoList.Any((x) => { return x.Id == actionInfo.ActionID; }))
                        {
                            bool localLockTaken = false;
                            try
                            {
                                // Both locks are held together, so the busy-list check,
                                // AddActionID and Enqueue act as one step. AddActionID re-enters
                                // m_actionIDListLock, which Monitor allows.
                                Monitor.Enter(m_queueLock, ref localLockTaken);
                                bool lockTaken = false;
                                try
                                {
                                    Monitor.Enter(m_actionIDListLock, ref lockTaken);
                                    // For example, if target A has backups but is already in the
                                    // busy list, it is skipped. If A is in neither the busy list
                                    // nor the queue, it is added to both.
                                    if(!m_actionIDList.Contains(actionInfo.ActionID)
                                        && !m_triggerQueue.Contains(actionInfo))
                                    {
                                        AutoDBRecoveryThread.AddActionID(actionInfo.ActionID);
                                        m_triggerQueue.Enqueue(actionInfo);
                                        Utility.DebugLog("Enqueue actionID={0}", actionInfo.ActionID);
                                    }
                                }
                                finally
                                {
                                    if (lockTaken)
                                    {
                                        Monitor.Exit(m_actionIDListLock);
                                    }
                                }
                            }
                            finally
                            {
                                if (localLockTaken)
                                {
                                    Monitor.Exit(m_queueLock);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// データベースの再登録を停止します。
        /// </summary>
        internal static void Stop()
        {
            bool lockTaken = false;
            try
            {
                // Holding m_lock keeps Start from creating workers while the teardown runs.
                Monitor.Enter(m_lock, ref lockTaken);
                try
                {
                    // Workers are cancelled and joined in parallel, so the total wait is roughly
                    // that of the slowest worker, which may be mid-restore or sleeping for
                    // m_insertInterval.
                    Parallel.ForEach(m_taskList, (task) =>
                    {
                        try
                        {
                            try
                            {
                                Utility.InitCurrentThreadCulture();
                                // スレッドを終了させる
                                task.Item1.Cancel(true);
                                // Blocks until the worker's loop ends. Because StartMTATask faults
                                // the task with the cancellation exception, a normal shutdown
                                // lands in the AggregateException catch.
                                task.Item2.Wait();
                            }
                            catch (AggregateException)
                            {
                                Utility.DebugLog("Auto rewrite database task stopped.");
                            }
                            catch (Exception ex)
                            {
                                Utility.ErrorLog("AutoDBRecoveryThread.Stop:" + ex.ToString());
                            }
                        }
                        finally
                        {
                            try
                            {
                                // The token source is disposed even when cancelling or waiting
                                // failed.
                                task.Item1.Dispose();
                            }
                            catch
                            {
                            }
                        }
                    });
                    // The task list has not been cleared yet, so the message is logged only if
                    // there were workers to stop.
                    if (IsThreadWorking)
                    {
                        Utility.InfoLog("AutoDBRecoveryThread.Stop:Auto rewrite database stopped.");
                    }
                    // The list is cleared only after every worker has been joined, so no worker
                    // touches the queue or busy list after this point.
                    m_taskList.Clear();

                    bool localLockTaken = false;
                    try
                    {
                        Monitor.Enter(m_queueLock, ref localLockTaken);
                        // Entries no worker has taken yet are discarded. They come back from the
                        // backups on the first timer tick after a later Start.
                        m_triggerQueue.Clear();
                    }
                    finally
                    {
                        if (localLockTaken)
                        {
                            Monitor.Exit(m_queueLock);
                        }
                    }
                    bool localLockTaken2 = false;
                    try
                    {
                        Monitor.Enter(m_actionIDListLock, ref localLockTaken2);
                        m_actionIDList.Clear();
                    }
                    finally
                    {
                        if (localLockTaken2)
                        {
                            Monitor.Exit(m_actionIDListLock);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utility.ErrorLog("AutoDBRecoveryThread.Stop:" + ex.ToString());
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_lock);
                }
            }
        }

        /// <summary>
        /// MTAThreadで実行するTaskを実行します。
        /// Threadの起動をMTATにしても、カレントのスレッドでRunやAwaitで実行するとInitializeSecurityがApartmentThreadedで初期化されるので
        /// (RuntimeHelpers内kernel32:ActivationContext.GetApartmentState)
        /// TaskはThreadをSTAで初期化して動作する。
        /// </summary>
        /// <param name="act">New ThreadでMTAで実行するActionデリゲート</param>
        /// <returns></returns>
        private static Task StartMTATask(Action act)
        {
            // A dedicated Thread is used so its apartment state can be set, and the
            // TaskCompletionSource gives callers a Task they can wait on for the thread's outcome.
            var tcs = new TaskCompletionSource<object>();
            // A new Thread is a foreground thread by default, so a worker that is still running
            // keeps the process alive until Stop cancels it.
            var th = new Thread(() =>
            {
                try
                {
                    act();
                    // Reached only if act returns, which the worker loops in Start do only by
                    // throwing.
                    tcs.SetResult(null);  // Indicate completion

                }
                catch (Exception exc)
                {
                    // Any exception, cancellation included, faults the task rather than marking it
                    // cancelled.
                    tcs.SetException(exc); // Indicate error
                    Utility.DebugLog("Auto rewrite database task stopped.");
                }
            });
            // The apartment state must be set before Start, because it cannot be changed once the
            // thread is running.
            th.SetApartmentState(ApartmentState.MTA);
            th.Start();
            return tcs.Task;
        }
    }
}
