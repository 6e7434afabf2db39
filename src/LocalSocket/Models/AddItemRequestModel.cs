/*
 * A socket request that adds an item on a named database controller. Execute passes the controller
 * name and argument to the data access layer under the calling application's name, then answers
 * with an acknowledgement. The payload is a two-element array, and the order in GetObjectData and
 * SetObjectData must match.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// AddItemメッセージ
    /// </summary>
    [CommandID(CommandID.AddItemRequest)]
    class AddItemRequestModel : BaseRequestModel
    {
        /// <summary>
        /// データベースコントロール定義名
        /// </summary>
        public string ControllerName { get; set; }
        /// <summary>
        /// 引数
        /// </summary>
        public object Args { get; set; }

        /// <summary>
        /// メッセージ作成メソッド
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="server"></param>
        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // An exception from AddItem leaves this method, so an acknowledgement is only returned
            // once the call has completed.
            dataAccess.AddItem(server.ApplicationName, ControllerName, Args);
            return new AckModel();
        }

        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            // Element 0 is the controller name and element 1 the argument; SetObjectData reads
            // them back in this order.
            return new object[] { ControllerName, Args };
        }

        /// <summary>
        /// メッセージオブジェクトをデータから初期化します
        /// </summary>
        /// <param name="objData"></param>
        internal override void SetObjectData(object objData)
        {
            // The cast throws InvalidCastException unless the payload is an object array whose
            // first element is a string or null.
            object[] obj = (object[])objData;
            this.ControllerName = (string)obj[0];
            this.Args = obj[1];
        }
    }
}
