/*
 * Tags each model class with its command ID, held as an int. AllowMultiple and Inherited are
 * false, so every derived model must declare its own ID.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// ローカルソケット通信で使用する各種Modelクラスに付与するAttributeです。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    class CommandIDAttribute : Attribute
    {
        /// <summary>
        /// コマンドID取得プロパティ
        /// </summary>
        public int CommandID { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="id"></param>
        public CommandIDAttribute(CommandID id)
        {
            // The enum is stored as its underlying int value.
            this.CommandID = (int)id;
        }
    }
}
