/*
 * A request for the history-database table name at a zero-based index. Execute asks the data
 * access layer for that index under the calling application's name and returns the name in a
 * response. The payload is just the boxed index.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// トリガアクションからヒストリDBにあるテーブル名を取得するリクエストのモデルクラス。
    /// </summary>
    [CommandID(CommandID.HistoryGetTablenameRequest)]
    class HistoryGetTableNameRequestModel : BaseRequestModel
    {
        /// <summary>
        /// 何番目か (先頭は0)
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 実行する
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="server"></param>
        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // The lookup runs while the response is being built, so an exception from it leaves
            // Execute.
            return new HistoryGetTableNameResponseModel()
            {
                TableName = dataAccess.HistoryGetTableName(server.ApplicationName, Index)
            };
        }

        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            // The int is boxed as the payload.
            return this.Index;
        }

        /// <summary>
        /// メッセージオブジェクトをデータから初期化します
        /// </summary>
        /// <param name="objData"></param>
        internal override void SetObjectData(object objData)
        {
            // Unboxing needs a boxed int exactly; a boxed long or short throws
            // InvalidCastException.
            this.Index = (int)objData;
        }
    }
}
