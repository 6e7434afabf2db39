namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// ヒストリDBで実行した結果に対するレスポンスモデル。
    /// </summary>
    [CommandID(CommandID.HistoryExecuteResponse)]
    class HistoryExecuteResponseModel : BaseResponseModel
    {
        /// <summary>
        /// execute結果を入れるフィールド
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            return this.Result;
        }

        /// <summary>
        /// メッセージオブジェクトをデータから初期化します
        /// </summary>
        /// <param name="objData"></param>
        internal override void SetObjectData(object objData)
        {
            // The result is passed through untouched, so its type must be one the serializer
            // accepts.
            this.Result = objData;
        }
    }
}
