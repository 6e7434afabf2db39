using System.Collections.Generic;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// leaf keyの情報
    /// </summary>
    public class PluginConfigMap
    {
        /// <summary>
        /// データリスト
        /// </summary>
        private Dictionary<string, List<PluginConfigInfo>> _map = new Dictionary<string, List<PluginConfigInfo>>();

        /// <summary>
        /// The map is created once per instance and cannot be replaced; callers change only its
        /// contents. PluginConfigInfo also derives from this class, so each entry can hold a nested
        /// map of its own.
        /// </summary>
        public Dictionary<string, List<PluginConfigInfo>> DataMap
        {
            get
            {
                return this._map;
            }
        }
    }

    /// <summary>
    /// leaf key1の情報
    /// </summary>
    public class PluginConfigData : PluginConfigMap
    {        
        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// 絶対パス
        /// </summary>
        public string FullName
        {
            get;
            set;
        }

        /// <summary>
        /// トリガーID
        /// </summary>
        public string TriggerID
        {
            get;
            set;
        }

        /// <summary>
        /// 実行順序番号
        /// </summary>
        public uint ExecuteSequenceNo
        {
            // Unsigned, so it cannot be negative.
            get;
            set;
        }

        /// <summary>
        /// コントローラ名
        /// </summary>
        public string ControllerName
        {
            get;
            set;
        }

        /// <summary>
        /// 説明
        /// </summary>
        public string Description
        {
            get;
            set;
        }
    }

    /// <summary>
    /// leaf key2の情報
    /// </summary>
    public class PluginConfigInfo : PluginConfigMap
    {
        /// <summary>
        /// Key
        /// </summary>
        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// Value
        /// </summary>
        public string Value
        {
            get;
            set;
        }
    }
}
