/*
 * A request with no payload that asks for the calling application's controller names.
 * GetObjectData sends null and SetObjectData ignores its input.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// コントローラ一覧取得メッセージの、メッセージ部分に当たります。
    /// </summary>
    [CommandID(CommandID.GetControllerNameRequest)]
    class GetControllerNamesRequestModel : BaseRequestModel
    {
        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            // There is nothing to send, so the payload is null.
            return null;
        }

        /// <summary>
        /// メッセージオブジェクトをデータから初期化します
        /// </summary>
        /// <param name="objData"></param>
        internal override void SetObjectData(object objData)
        {
        }

        /// <summary>
        /// メッセージ作成メソッド
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // The list goes into the response unchanged; the response turns it into an array when
            // it is serialized.
            var controllerNames = dataAccess.GetControllerNames(server.ApplicationName);

            return new GetControllerNamesResponseModel()
            {
                ControllerNames = controllerNames,
            };
        }
    }
}
