/*
 * Polls for backups on a fixed period and hands them to AutoDBRecoveryThread. A static
 * System.Timers.Timer calls tim_Elapsed, which asks RestoreManager whether any backup exists and,
 * if so, calls SetData to queue the matching targets. The recovery workers must already be
 * running, or SetData queues nothing.
 */
using System;
using System.Timers;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// データベース再登録を行うためのスレッドハンドラです。
    /// </summary>
    class AutoDBRecoveryTimer
    {
        #region テンポラリ変数
        /// <summary>
        /// データベースのバックアップ状況をチャックするタイマー
        /// </summary>
        static Timer tim = null;
        #endregion

        #region public members
        /// <summary>
        /// The default period is 60000 ms. AutoReset defaults to true, so ticks repeat until Stop.
        /// </summary>
        static AutoDBRecoveryTimer()
        {
            tim = new Timer();
            tim.Interval = 60000;  // 60秒毎
            tim.Elapsed += new ElapsedEventHandler(tim_Elapsed);
        }

        public static void Init(int interval)
        {
            // The interval is given in seconds, so Init(30) sets 30000 ms. Zero or negative values
            // keep the current period.
            if (interval > 0)
            {
                tim.Interval = interval * 1000;
            }
        }

		/// <summary>
		/// データベースのバックアップ状況をチェックするタイマーを開始します。	/// </summary>
		public static void Start()
		{
            tim.Start();
		}

        /// <summary>
        /// データベースのバックアップ状況をチェックするタイマーを終了します。	
        /// </summary> 
        public static void Stop()
        {
            tim.Stop();
        }
        #endregion

        /// <summary>
        /// 定周期でバックアップファイルの存在チェック
        /// Threadの動作チェックを行う。
        /// Threadが停止かつバックアップファイルが存在する場合、 Threadを開始する
        /// (ファイル検索後、変数に格納する)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void tim_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, and exceptions are caught and logged here
            // rather than escaping the callback.
            Utility.DebugLog("AutoDBRecoveryTimer tick event.");

            try
            {
                // バックアップファイルの有無をチェックする。
                if (RestoreManager.HasBackup())
                {
                    Utility.DebugLog("Backup file exist.");

                    // リストアする情報をQueueに格納する
                    AutoDBRecoveryThread.SetData();
                    
                }
                else
                {
                    Utility.DebugLog("Backup file doesn't exist.");
                }
            }
            catch (Exception err)
            {
                Utility.DebugLog(err.ToString());
            }
        }
    }
}
