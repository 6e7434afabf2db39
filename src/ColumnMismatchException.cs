using System;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// カラムが足りない時の例外を表します。
    /// </summary>
    public class ColumnMismatchException : Exception
    {
        /// <summary>
        /// ColumnMismatchExceptionクラスを初期化します。
        /// </summary>
        public ColumnMismatchException() : base()
        {
            
        }
    }
}
