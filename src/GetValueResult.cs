namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// GetValueの結果
    /// </summary>
    public class GetValueResult
    {
        /// <summary>
        /// 処理結果
        /// </summary>
        public bool Result
        {
            get;
            private set;
        }

        /// <summary>
        /// 取得した値
        /// </summary>
        public object Value
        {
            get;
            private set;
        }

        /// <summary>
        /// GetValueRequest
        /// </summary>
        public GetValueRequest Request
        {
            get;
            private set;
        }

        /// <summary>
        /// Controller操作のエラー情報(未実装)
        /// </summary>
        public int HResult
        {
            // Unlike the other members, HResult has a public setter.
            get;
            set;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="result"></param>
        /// <param name="value"></param>
        /// <param name="hresult"></param>
        /// <param name="request"></param>
        public GetValueResult(bool result, object value, int hresult, GetValueRequest request)
        {
            // All values are fixed here; only HResult can change later.
            this.Result = result;
            this.Value = value;
            this.Request = request;
            this.HResult = hresult;
        }

    }
}
