/*
 * A request with no payload that asks whether the history database is enabled for the calling
 * application.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// ヒストリDBが有効か否かのメッセージを表すクラス
    /// </summary>
    [CommandID(CommandID.HistoryGetEnableRequest)]
    public class HistoryIsEnableRequestModel : BaseRequestModel
    {
        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            // No data is needed, so the payload is null.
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
        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // The answer comes back as a bool in the response.
            return new HistoryIsEnableResponseModel()
            {
                IsEnabled = dataAccess.HistoryIsEnable(server.ApplicationName)
            };
        }
    }
}
