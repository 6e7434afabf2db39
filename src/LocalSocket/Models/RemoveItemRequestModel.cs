/*
 * Request to remove an item from a controller, identified by index or name. The body is {
 * controller name, index }, and the server replies with an acknowledgement after the removal.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// アイテムの削除のリクエストを表すモデルです。
    /// </summary>
    [CommandIDAttribute(CommandID.RemoveItemRequest)]
    class RemoveItemRequestModel : BaseRequestModel
    {
        /// <summary>
        /// 対象コントローラの名前を取得または設定します。
        /// </summary>
        public string ControllerName
        {
            get;
            set;
        }
        /// <summary>
        /// 対象アイテムを指すインデックス、もしくはアイテム名を取得または設定します。
        /// </summary>
        public object Index
        {
            get;
            set;
        }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            dataAccess.RemoveItem(server.ApplicationName,ControllerName, Index);
            return new AckModel();
        }

        internal override object GetObjectData()
        {
            return new object[] { ControllerName, Index };
        }
        internal override void SetObjectData(object objData)
        {
            // Uses direct casts: a body that is not an object array, or a controller name that is
            // not a string, throws InvalidCastException. A null name stays null.
            var items = (Object[])objData;
            ControllerName = (string)items[0];
            // Index is passed to RemoveItem unchanged, so the sender decides whether it is a
            // number or a name.
            Index = items[1];
        }
    }
}
