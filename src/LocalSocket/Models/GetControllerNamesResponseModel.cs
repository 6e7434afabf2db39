/*
 * A response carrying the controller names, sent over the wire as a string array.
 */
using System.Collections.Generic;
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// コントローラ一覧取得メッセージの、メッセージ部分に当たります。
    /// </summary>
    [CommandID(CommandID.GetControllerNameResponse)]
    class GetControllerNamesResponseModel : BaseResponseModel
    {
        /// <summary>
        /// コントローラ名の一覧
        /// </summary>
        public IList<string> ControllerNames { get; set; }

        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            // Copies the list into a new string[]. A null list stays null.
            return (ControllerNames != null) ? ControllerNames.ToArray() : null;
        }

        /// <summary>
        /// メッセージオブジェクトをデータから初期化します
        /// </summary>
        /// <param name="objData"></param>
        internal override void SetObjectData(object objData)
        {
            // With "as", a payload that is not a string[] (an object[] of strings, for example)
            // gives a null list instead of throwing.
            string[] obj = objData as string[];

            this.ControllerNames = obj;
        }
    }
}
