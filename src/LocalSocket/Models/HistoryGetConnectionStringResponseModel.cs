/*
 * A response whose whole payload is one history-database connection string.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// ヒストリDBにアクセスするための接続文字列レスポンスモデル
    /// </summary>
    [CommandID(CommandID.HistoryGetConnectionStringResponse)]
    class HistoryGetConnectionStringResponseModel : BaseResponseModel
    {
        /// <summary>
        /// 接続文字列
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            // The string itself is the payload; null is sent as null.
            return this.ConnectionString;
        }

        /// <summary>
        /// メッセージオブジェクトをデータから初期化します
        /// </summary>
        /// <param name="objData"></param>
        internal override void SetObjectData(object objData)
        {
            // A null payload gives a null string; any other type throws InvalidCastException.
            this.ConnectionString = (string)objData;
        }
    }
}
