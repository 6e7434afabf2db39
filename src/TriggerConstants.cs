namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// トリガプラグイン設定のキー値を定義したクラス
    /// </summary>
    public static class TriggerConstants
    {
        /// <summary>
        /// 失敗時のリトライ有無を表すキー
        /// </summary>
        public static readonly string CONFIG_RETRY = "_Retry";
        /// <summary>
        /// リトライの間隔(ミリ秒)を表すキー
        /// </summary>
        public static readonly string CONFIG_RETRY_INTERVAL = "_RetryInterval";
        /// <summary>
        /// リトライファイル数上限を表すキー
        /// </summary>
        public static readonly string CONFIG_RETRY_MAX_FILES = "_RetryMaxFiles";
        /// <summary>
        /// 非同期有無を表すキー
        /// </summary>
        public static readonly string CONFIG_ASYNC = "_Async";
        /// <summary>
        /// 実行するトリガアクションの型情報を表すキー
        /// </summary>
        public static readonly string CONFIG_TRIGGER_ACTION_FULL_NAME = "_TriggerActionFullName";
        /// <summary>
        /// トリガID(プラグイン設定のDBを一意に識別するID)を表すキー(変更禁止)
        /// </summary>
        public static readonly string _CONFIG_ID = "__Id";
        /// <summary>
        /// Controller名を表すキー(変更禁止)
        /// </summary>
        public static readonly string _CONFIG_CONTROLLER = "__Controller";
        /// <summary>
        /// アクション名を表すキー(変更禁止)
        /// </summary>
        public static readonly string _CONFIG_ACTION_NAME = "__ActionName";
        /// <summary>
        /// トレースID（トリガ情報を識別するID）を表すキー(変更禁止)
        /// </summary>
        public static readonly string _CONFIG_TRACE_ID = "__TraceId";

        /// <summary>
        /// トリガ設定 _Asyncの値 true(1)
        /// </summary>
        public static readonly string NUM_STR_TRUE = "1";
        /// <summary>
        /// トリガ設定 _Asyncの値 false(0)
        /// </summary>
        public static readonly string NUM_STR_FALSE = "0";

        #region ディレクトリ用変数
        /// <summary>
        /// 変更ファイル格納ディレクトリ
        /// </summary>
        public static readonly string PLUGIN_DIR = "Plugin";
        /// <summary>
        /// テンポラリディレクトリ名称
        /// </summary>
        public static readonly string PLUGIN_TEMP_DIR = "PluginTemp";
        /// <summary>
        /// リトライファイルディレクトリ名称
        /// </summary>
        public static readonly string RETRY_DIR = "Retry";
        /// <summary>デリミタ'¥'</summary> 
        public static readonly string PROF_DELIMITER = @"\";
        /// <summary>デリミタ'¥'</summary> 
        public static readonly char CHAR_DELIMITER = '\\';
        #endregion
    }
}
