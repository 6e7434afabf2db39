/*
 * Requests the item names of one controller. Only the controller name crosses the socket, as a
 * bare string, and Execute returns the names from IDataAccess in a GetItemNamesResponseModel.
 */
using System.Collections.Generic;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// GetItemNamesをリクエストするためのリクエスト情報です。
    /// </summary>
    [CommandID(CommandID.GetItemNameRequest)]
    class GetItemNamesRequestModel : BaseRequestModel
    {
        /// <summary>
        /// Controller名を取得します。
        /// </summary>
        public string ControllerName
        {
            get;
            set;
        }

        internal override object GetObjectData()
        {
            return ControllerName;
        }

        internal override void SetObjectData(object objData)
        {
            ControllerName = (string)objData;
        }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // The lookup is scoped by the server's application name as well as the controller
            // name.
            IList<string> itemNames = dataAccess.GetItemNames(server.ApplicationName, ControllerName);
            return new GetItemNamesResponseModel() { ItemNames = itemNames };
        }
    }
}
