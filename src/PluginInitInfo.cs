/*
 * Settings handed to a plugin: config file path, retry switch and interval, maximum backup count,
 * and a locale ID for resources. It also carries the IDataAccess used for controller access,
 * connection strings keyed by string, and the DataMap dictionary inherited from PluginConfigMap.
 * Every property is a plain settable value with no checks.
 */
using System.Collections.Generic;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// プラグインに渡される情報
    /// </summary>
    public class PluginInitInfo : PluginConfigMap
    {
        /// <summary>
        /// 設定ファイルパス
        /// </summary>
        public string ConfigFilePath
        {
            get;
            set;
        }
        /// <summary>
        /// リトライの有効/無効
        /// </summary>
        public bool IsRetryEnabled
        {
            get;
            set;
        }
        /// <summary>
        /// リトライ間隔
        /// </summary>
        public int RetryInterval
        {
            get;
            set;
        }
        /// <summary>
        /// MAXバックアップ数
        /// </summary>
        public int MaxBackupCount
        {
            get;
            set;
        }       
        /// <summary>
        /// リソース用のロケール
        /// </summary>
        public int Lcid
        {
            get;
            set;
        }

        /// <summary>
        /// IDataAccessインターフェイス
        /// </summary>
        public IDataAccess DataAccess
        {
            get;
            set;
        }

        /// <summary>
        /// コネクション文字列のインスタンス
        /// </summary>
        public Dictionary<string, CommonConnectionStringInfo> CommonConnectionStringMap
        {
            get;
            set;
        }
    }

}
