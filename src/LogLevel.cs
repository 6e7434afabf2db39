namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// ログレベルの値の定義
    /// </summary>
    public static class LogLevel
    {
        /// <summary>
        /// デバッグ情報
        /// </summary>
        public static readonly ushort Debug = 0;

        /// <summary>
        /// 詳細情報
        /// </summary>
        public static readonly ushort Info = 1;

        /// <summary>
        /// 警告情報
        /// </summary>
        public static readonly ushort Warning = 2;

        /// <summary>
        /// エラー情報
        /// </summary>
        public static readonly ushort Error = 3;

        /// <summary>
        /// 致命的なエラー情報
        /// </summary>
        public static readonly ushort Fatal = 4;
    }
}
