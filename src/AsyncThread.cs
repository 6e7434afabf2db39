/*
 * Runs trigger actions on a pool of long-running worker tasks that all read from one shared queue.
 * Add enqueues a trigger and its sequence number while the queue is below the limit read in Start.
 * If the queue is full, Add logs an error and deletes the trigger. Every enqueue and every dequeue
 * publishes the new queue length through PutValue. Start launches the workers, and each one polls
 * the queue, runs a trigger, logs the time it took and, when PerformanceCheckFlag is set, records
 * start and end ticks per trigger ID for GetPerformanceLogList. Stop cancels and waits for every
 * worker, then empties the task list and the queue.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// 非同期処理
    /// </summary>
    internal static class AsyncThread
    {
        #region 変数
        static object m_lock = new object();
        /// <summary>
        /// 非同期実行用のタスクリスト
        /// </summary>
        static List<Tuple<CancellationTokenSource, Task>> m_taskList = new List<Tuple<CancellationTokenSource, Task>>();
        /// <summary>
        /// 非同期実行用のキュー
        /// </summary>
        static ConcurrentQueue<Tuple<TriggerActionBase, uint>> m_triggerQueue = new ConcurrentQueue<Tuple<TriggerActionBase, uint>>();  
        /// <summary>
        /// 非同期実行用のキューデータ数
        /// </summary>
        private const string ASYNC_QUEUE_SIZE_KEY = "$CSQ_ASYNC_QUEUE_COUNT$";
        /// <summary>
        /// 非同期処理スレッドにて実際に処理を行ったときのパフォーマンスログハッシュテーブル
        /// </summary>
        static ConcurrentDictionary<string, List<AsyncTriggerPerformanceInfo>> m_performanceLogDict = new ConcurrentDictionary<string, List<AsyncTriggerPerformanceInfo>>();

        /// <summary>
        /// Only Start sets this, from GlobalData.TriggerActionQueueSize. Until then it is zero, so
        /// Add rejects every trigger that arrives before Start runs.
        /// </summary>
        static int m_maxQueueSize;
        #endregion
        #region 内部関数
        /// <summary>
        /// 非同期処理用キュー数量送信
        /// </summary>
        /// <param name="size">データ数量</param>
        private static void SendAsyncQueueSize(int size)
        {
            // Sends the length as the value of a single PutValueRequest under the fixed
            // application name given here.
            Utility.DataAccessInterface.PutValue("_1NTERN@L_@PPL1C@T10N", new[]
            {
                new PutValueRequest("", ASYNC_QUEUE_SIZE_KEY, "Value", size, false, 0)
            });
        }

        #endregion
        #region 外部関数
        /// <summary>
        /// 非同期実行用キューに処理を追加する
        /// </summary>
        /// <param name="trigger">実行対象</param>
        /// <param name="seqNo">シーケンス番号</param>
        public static void Add(TriggerActionBase trigger, uint seqNo)
        {
            // Items are accepted while the count is below the limit. With a limit of 3 and 3 items
            // queued, the fourth Add goes to the else branch.
            if (m_triggerQueue.Count < m_maxQueueSize)
            {
                m_triggerQueue.Enqueue(new Tuple<TriggerActionBase, uint>(trigger, seqNo));
                Utility.DebugLog(string.Format("{0}[{1}]Queued to the asynchronous execution queue. (count / max : {2} / {3})", trigger.Name, trigger.ActionDescription, m_triggerQueue.Count, m_maxQueueSize));
                SendAsyncQueueSize(m_triggerQueue.Count);
            }
            else
            {
                Utility.ErrorLog(string.Format("{0}[{1}]Queueing to the asynchronous execution queue failed because the queue was full.", trigger.Name, trigger.ActionDescription));

                // A rejected trigger is never run. It is handed to DeleteTrigger instead of being
                // kept for later.
                TriggerActionEntrance.DeleteTrigger(trigger);
            }
        }
        /// <summary>パフォーマンスログハッシュテーブルのクリア
        /// </summary>
        internal static void ClearPerformanceLogDict()
        {
            // Resets the 100-record cap for every trigger ID, so later runs are recorded again.
            m_performanceLogDict.Clear();
        }

        /// <summary>
        /// パフォーマンスログモデルを作成する
        /// ※指定されたトリガ（IDで指定）について100件までのログを取る設計となっています
        /// </summary>
        /// <param name="triggerId">トリガID</param>
        /// <param name="seqNo">シーケンス番号</param>
        /// <returns>作成されたログセットのインスタンスを取得する</returns>
        private static AsyncTriggerPerformanceInfo GetPerformanceLogModel(string triggerId, uint seqNo)
        {
            // Returning null tells the worker to skip recording. The worker checks for null before
            // setting StartTime and EndTime.
            if (!PerformanceCheckFlag)
            {
                return null;
            }
            var list = m_performanceLogDict.GetOrAdd(triggerId, id => new List<AsyncTriggerPerformanceInfo>());
            // At most 100 records per trigger ID; later runs are not recorded until
            // ClearPerformanceLogDict is called. Workers of the same trigger add at once, so the
            // list is locked.
            lock (list)
            {
                if (list.Count < 100)
                {
                    var model = new AsyncTriggerPerformanceInfo { ExecuteSequenceNo = seqNo };
                    list.Add(model);
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// 指定されたトリガの非同期実行におけるパフォーマンスログの一覧を取得する
        /// </summary>
        /// <param name="triggerId">トリガID</param>
        /// <returns>パフォーマンスログの一覧を取得する</returns>
        internal static List<AsyncTriggerPerformanceInfo> GetPerformanceLogList(string triggerId)
        {
            List<AsyncTriggerPerformanceInfo> list;
            if (m_performanceLogDict.TryGetValue(triggerId, out list))
            {
                // Returns the stored list itself, not a copy, so records that workers add later
                // also appear in it.
                return list;
            }
            // Null when no run of that trigger has been recorded since the last clear.
            return null;
        }
        /// <summary>
        /// 非同期処理のパフォーマンスチェックを行うかどうか
        /// </summary>
        internal static bool PerformanceCheckFlag
        {
            get;
            set;
        }

        /// <summary>
        /// スレッドスタート
        /// </summary>
        public static void Start()
        {
            // Start must run before Add can accept anything, because the queue limit is read here.
            m_maxQueueSize = GlobalData.TriggerActionQueueSize;
            var threadCount = GlobalData.TriggerActionThreadCount;

            // Creates one task per configured thread. The loop index becomes the task state and so
            // the worker's ThreadNumber, which is 0 for the first worker.
            for (int i = 0; i < threadCount; i++)
            {
                Task task = null;
                var cs = new CancellationTokenSource();
                // LongRunning gives the endless polling loop its own thread. The token passed here
                // lets the task end in the Canceled state when the loop throws on that same token.
                task = new Task((threadNumber) =>
                {
                    Utility.InitCurrentThreadCulture();
                    while (true)
                    {
                        TriggerActionBase trigger = null;
                        uint seqNo = 0;
                        // Quick check before dequeuing. TryDequeue can still fail if another
                        // worker takes the item first, which leaves trigger null for this pass.
                        if (m_triggerQueue.Count > 0)
                        {
                            try
                            {
                                Tuple<TriggerActionBase, uint> tmpTuple;
                                if (m_triggerQueue.TryDequeue(out tmpTuple))
                                {
                                    trigger = tmpTuple.Item1;
                                    // Records which worker runs this trigger.
                                    trigger.ThreadNumber = (int)threadNumber;
                                    seqNo = tmpTuple.Item2;
                                    SendAsyncQueueSize(m_triggerQueue.Count);
                                }
                            }
                            catch (Exception e)
                            {
                                Utility.ErrorLog(e);
                            }
                        }
                        // Skipped when nothing was dequeued, so the loop goes straight to the
                        // cancellation check and the 1 ms sleep.
                        if (trigger != null)
                        {
                            // ログ用（処理時間記録）
                            var start = Utility.GetCurrentTime();

                            try
                            {
                                // 単体テスト用
                                var perfLogModel = GetPerformanceLogModel(trigger.TriggerId, seqNo);
                                // The model is null when PerformanceCheckFlag is off or this
                                // trigger ID already has 100 records.
                                if (perfLogModel != null)
                                {
                                    perfLogModel.StartTime = start;
                                }

                                // トリガ実行
                                TriggerActionEntrance.StartTrigger(trigger);



                                // ログ用（処理時間記録）
                                var end = Utility.GetCurrentTime();

                                // 単体テスト用
                                if (perfLogModel != null)
                                {
                                    perfLogModel.EndTime = end;
                                }

                                // ログ用（処理時間算出）
                                uint span;
                                // The tick counter is uint milliseconds and wraps about every 49.7
                                // days. Example: start 4294967290, end 5 gives
                                // uint.MaxValue-start+end+1 = 11 ms.
                                if (end < start)
                                {
                                    // 49日以上CAOコントローラが起動し、間にトリガ処理が発生している
                                    span = uint.MaxValue - start + end + 1;
                                }
                                else
                                {
                                    // Normal case: end is at or after start within the same tick
                                    // cycle.
                                    span = end - start;
                                }
                                string timeStr;
                                // span is unsigned, so this branch is exactly the 0 ms case.
                                if (span < 1)
                                {
                                    timeStr = "(less than 1ms)";
                                }
                                else
                                {
                                    timeStr = string.Format("({0} ms)", span);
                                }

                                Utility.DebugLog(string.Format("{0}[{1}]Async action finished. {2}", trigger.Name, trigger.ActionDescription, timeStr));
                            }
                            catch
                            {
                                // ログ用（処理時間記録）
                                var end = Utility.GetCurrentTime();

                                // ログ用（処理時間算出）
                                uint span;
                                // An exception from StartTrigger lands here and is only logged
                                // with the elapsed time, so the worker keeps running. A record
                                // made for this run keeps EndTime at 0. The wrap handling is the
                                // same as on the success path.
                                if (end < start)
                                {
                                    // 49日以上CAOコントローラが起動し、間にトリガ処理が発生している
                                    span = uint.MaxValue - start + end + 1;
                                }
                                else
                                {
                                    span = end - start;
                                }
                                string timeStr;
                                if (span < 1)
                                {
                                    timeStr = "(less than 1ms)";
                                }
                                else
                                {
                                    timeStr = string.Format("({0} ms)", span);
                                }

                                Utility.DebugLog(string.Format("{0}[{1}]Async action failed. {2}", trigger.Name, trigger.ActionDescription, timeStr));
                            }
                        }
                        // Cancellation is checked only between items, so Stop waits for a running
                        // trigger to finish. The OperationCanceledException thrown here ends the
                        // task as Canceled.
                        cs.Token.ThrowIfCancellationRequested();
                        // Keeps the idle loop from spinning when the queue is empty. It also runs
                        // after every processed item.
                        Thread.Sleep(1);
                    }

                }, i, cs.Token, TaskCreationOptions.LongRunning);
                // Registered before the task starts, so Stop can find every task.
                m_taskList.Add(new Tuple<CancellationTokenSource, Task>(cs, task));
                task.Start();
            }
        }

        /// <summary>
        /// スレッド停止
        /// </summary>
        public static void Stop()
        {
            try
            {
                // Workers are cancelled and awaited in parallel, so stopping takes about as long
                // as the slowest running trigger, not the sum of all of them.
                Parallel.ForEach(m_taskList, (task) =>
                {
                    try
                    {
                        try
                        {
                            task.Item1.Cancel(true);
                            // Wait throws AggregateException once a task ends as Canceled, which
                            // is how a worker normally stops, and that case is logged as a stop.
                            // Any other exception is logged as an error.
                            task.Item2.Wait();
                        }
                        catch (AggregateException)
                        {
                            Utility.DebugLog("Trigger Action thread stopped.");
                        }
                        catch (Exception e)
                        {
                            Utility.ErrorLog(e);
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Each source is disposed whether or not the wait succeeded. Any
                            // failure while disposing is ignored.
                            task.Item1.Dispose();
                        }
                        catch
                        {
                        }
                    }
                });

                m_taskList.Clear();

                // Triggers still in the queue are discarded without being run or deleted.
                m_triggerQueue.Clear();
            }
            catch (Exception e)
            {
                Utility.ErrorLog(e);
            }
        }
        #endregion
    }
    /// <summary>
    /// 単体テスト用
    /// </summary>
    public class AsyncTriggerPerformanceInfo
    {
        /// <summary>
        /// The sequence number that was given to Add for this run.
        /// </summary>
        public uint ExecuteSequenceNo { get; set; }
        /// <summary>
        /// Raw ticks from Utility.GetCurrentTime. EndTime can be smaller than StartTime when the
        /// tick counter wraps.
        /// </summary>
        public uint StartTime { get; set; }
        public uint EndTime { get; set; }
    }
}
