/*
 * Declares three local-socket message models, each tied to a command by the CommandID attribute
 * and converted to and from one plain object. The connection-string request carries a single index
 * and is answered from history under the server's application name. The extended execute request
 * reuses ExecuteRequestModel with a multi-rank array serializer and an extended response. The
 * acknowledgement carries no data.
 */
using System;
using System.IO.Pipes;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>接続文字列を履歴取得開始から指定インデックスで取得。</summary>
    [CommandID(CommandID.HistoryGetConnectionStringRequest)]
    class HistoryGetConnectionStringRequestModel : BaseRequestModel
    {
        /// <summary>
        /// Only this integer travels as payload: GetObjectData returns it boxed and SetObjectData
        /// unboxes it.
        /// </summary>
        public int Index { get; set; }

        internal override object GetObjectData()
        {
            return this.Index;
        }

        internal override void SetObjectData(object objData)
        {
            // The payload must be a boxed int; null or any other type makes this cast throw.
            this.Index = (int)objData;
        }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            return new HistoryGetConnectionStringResponseModel() { ConnectionString = dataAccess.HistoryGetConnectionString(server.ApplicationName, Index) };
        }
    }

    /// <summary>クエリ実行リクエストモデル。</summary>
    [CommandID(CommandID.ExecuteExRequest)]
    class ExecuteExRequestModel : ExecuteRequestModel
    {
        protected override BaseModel.ISerializer CreateSerializer()
        {
            return new BaseModel.MultiRankArraySerializer();
        }

        /// <summary>
        /// 応答モデルを生成する。
        /// </summary>
        /// <returns>生成した応答モデル。</returns>
        protected override ExecuteResponseModel CreateResponse()
        {
            return new ExecuteExResponseModel();
        }
    }

    [CommandID(CommandID.Ack)]
    class AckModel : BaseResponseModel
    {
        internal override object GetObjectData()
        {
            return null;
        }

        internal override void SetObjectData(object objData)
        {
        }
    }
}
