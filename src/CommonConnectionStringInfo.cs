using System;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// DataBase information
    /// </summary>
    public class CommonConnectionStringInfo
    {
        /// <summary>
        /// 接続文字列の種類
        /// </summary>
        public ConnectionType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// DB connection string
        /// </summary>
        public string ConnectionString
        {
            get;
            private set;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="conStr"></param>
        public CommonConnectionStringInfo(ConnectionType type, string conStr)
        {
            // Both values are fixed at construction.
            this.Type = type;
            this.ConnectionString = conStr;
        }
    }
}
