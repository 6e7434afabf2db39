/*
 * Carries a controller command over the local socket. GetObjectData packs the four fields into an
 * object array for transport, SetObjectData unpacks them on the receiving side, and Execute runs
 * the command through IDataAccess and answers with an acknowledgement.
 */
using ORiN2.ManagedCAO;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// ControllerのCommandExecuteをリクエストするためのリクエスト情報です。
    /// </summary>
    [CommandID(CommandID.CommandExecuteRequest)]
    class CommandExecuteRequestModel : BaseRequestModel
    {
        /// <summary>
        /// Controller名を取得します。
        /// </summary>
        public string ControllerName
        {
            get;
            set;
        }
        
        /// <summary>
        /// Item名を取得します。
        /// </summary>
        public string ItemName
        {
            get;
            set;
        }

        /// <summary>
        /// 実行コマンドを取得します。
        /// </summary>
        public CommandType Command
        {
            get;
            set;
        }

        
        /// <summary>
        /// 引数データを取得します
        /// </summary>
        public object Args
        {
            get;
            set;
        }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // Args passes through CaoUtility.ConvertDecimalToCy before it reaches ExecuteCommand.
            // The reply is always an AckModel and carries no command result.
            dataAccess.ExecuteCommand(server.ApplicationName, this.ControllerName, this.ItemName, this.Command, CaoUtility.ConvertDecimalToCy(this.Args));
            return new AckModel();
        }

        internal override object GetObjectData()
        {
            // The element order is the wire format: name, item, command as int, then args.
            // SetObjectData reads the same indexes, so the two methods must change together.
            return new object[] { ControllerName, ItemName, (int)Command, Args };
        }

        internal override void SetObjectData(object objData)
        {
            object[] arrData = (object[])objData;
            ControllerName = (string)arrData[0];
            ItemName = (string)arrData[1];
            Command = (CommandType)arrData[2];
            Args = arrData[3];
        }
    }
}
