namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// ヒストリDBに格納されているテーブルの個数のレスポンスモデル。
    /// </summary>
    [CommandID(CommandID.HistoryGetMaxCountResponse)]
    class HistoryGetMaxCountResponseModel : BaseResponseModel
    {
        /// <summary>
        /// 個数
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            return this.Count;
        }

        /// <summary>
        /// メッセージオブジェクトをデータから初期化します
        /// </summary>
        /// <param name="objData"></param>
        internal override void SetObjectData(object objData)
        {
            // The payload must be a boxed int, as written by GetObjectData.
            this.Count = (int)objData;
        }
    }
}
