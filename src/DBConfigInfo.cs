using System.Collections.Generic;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// DataBase information
    /// </summary>
    public class DBConfigInfo
    {
        /// <summary>
        /// Controller名
        /// </summary>
        public string ControllerName
        {
            get;
            set;
        }

        /// <summary>
        /// アクションID
        /// </summary>
        public string ActionID
        {
            // Matched against backup Ids when backups are queued; recovery workers skip an entry
            // whose ActionID is null or empty.
            get;
            set;
        }

        /// <summary>
        /// DB connection string
        /// </summary>
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// テーブル名
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// カラム名
        /// </summary>
        public IList<string> ColumnNameList
        {
            // Passed to RestoreManager together with the connection string and table name.
            get;
            set;
        }
    }
}
