using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// 接続が切れたときに送出される例外
    /// </summary>
    public class ConnectionClosedException : Exception
    {
        /// <summary>
        /// システムの既定メッセージで初期化する
        /// </summary>
        public ConnectionClosedException() : base()
        {
        }
    }
}
