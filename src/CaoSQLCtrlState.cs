namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// Controllerの状態の定義
    /// </summary>
    public static class CaoSQLCtrlState
    {
        /// <summary>
        /// 未初期化
        /// </summary>
        public static readonly int Uninit = 0;

        /// <summary>
        /// 動作中
        /// </summary>
        public static readonly int Active = 1;

        /// <summary>
        /// 停止中
        /// </summary>
        public static readonly int Deactive = 2;

        /// <summary>
        /// オープン失敗
        /// </summary>
        public static readonly int Error = 3;

        /// <summary>
        /// 中断
        /// </summary>
        public static readonly int Terminated = 4;

        /// <summary>
        /// オープンリトライ実行中
        /// </summary>
        public static readonly int ConnectTimeoutWaiting = 5;

        /// <summary>
        /// バックアップスレッド中断中
        /// </summary>
        public static readonly int SamplingThreadWaiting = 6;
    }
}
