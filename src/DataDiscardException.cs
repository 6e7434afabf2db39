using System;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// バックアップのファイルにあるデータをDBに挿入できない時の例外を表します。
    /// </summary>
    public class DataDiscardException : Exception
    {
        /// <summary>
        /// DataDiscardExceptionクラスの初期化を行います。
        /// </summary>
        public DataDiscardException() : base()
        {
            
        }
    }
}
