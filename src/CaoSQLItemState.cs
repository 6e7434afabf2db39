namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// Itemの状態の定義
    /// </summary>
    public static class CaoSQLItemState
    {
        /// <summary>
        /// 評価成功
        /// </summary>
        public static readonly int Succeeded = 0;

        /// <summary>
        /// 評価失敗
        /// </summary>
        public static readonly int Failed = 1;

        /// <summary>
        /// 未評価
        /// </summary>
        public static readonly int Undefined = 2;
    }
}
