using System.Collections.Generic;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// DataBase information
    /// </summary>
    public class DBInfo
    {
        /// <summary>
        /// コネクション情報リスト
        /// </summary>
        public IList<DBConfigInfo> DBConfigList
        {
            get;
            set;
        }

        /// <summary>
        /// 自動リカバリの有効/無効
        /// </summary>
        public bool IsAutoRecoveryEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// 自動リカバリチェック間隔
        /// </summary>
        public int AutoRecoveryInterval
        {
            get;
            set;
        }

        /// <summary>
        /// データ登録間隔
        /// </summary>
        public int InsertInterval
        {
            get;
            set;
        }
    }
}
