/*
 * Error responses hold a message and an HResult, serialized as the two-element array [message,
 * HResult]; the connection-error variant reuses this exact shape under its own command ID.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// エラー応答モデルクラス
    /// </summary>
    [CommandID(CommandID.Error)]
    internal class ErrorModel : BaseResponseModel
    {
        /// <summary>
        /// エラーメッセージプロパティクラス
        /// </summary>
        public string ErrorMsg { get; set; }
        
        /// <summary>
        /// HResultプロパティクラス
        /// </summary>
        public int HResult { get; set; }
        
        internal override object GetObjectData()
        {
            return new object[] { this.ErrorMsg, this.HResult };
        }

        internal override void SetObjectData(object objData)
        {
            // The direct cast throws on a non-array payload; Convert.ToString turns a null message
            // into an empty string.
            var objList = (object[])objData;
            this.ErrorMsg = Convert.ToString(objList[0]);
            this.HResult = Convert.ToInt32(objList[1]);
        }
    }
    
    /// <summary>
    /// Adds no members, so only the command ID tells it apart from a plain error.
    /// </summary>
    [CommandID(CommandID.ConnectionError)]    
    internal class ConnectionErrorModel : ErrorModel
    {
    }
}
