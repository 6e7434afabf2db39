namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// Itemの属性の定義
    /// </summary>
    public static class CaoSQLItemAttribute
    {
        /// <summary>
        /// 読込み・書込み可能
        /// </summary>
        public static readonly int ReadWrite = 0;

        /// <summary>
        /// 読込み可能
        /// </summary>
        public static readonly int ReadOnly = 1;

        /// <summary>
        /// 書込み可能
        /// </summary>
        public static readonly int WriteOnly = 2;
    }
}
