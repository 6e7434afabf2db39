namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// PutValueの結果
    /// </summary>
    public class PutValueResult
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
        /// Controller操作のエラー情報(未実装)
        /// </summary>
        public int HResult
        {
            get;
            private set;
        }

        /// <summary>
        /// PutValueRequest
        /// </summary>
        public PutValueRequest Request
        {
            get;
            private set;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="result"></param>
        /// <param name="hresult"></param>
        /// <param name="request"></param>
        public PutValueResult(bool result, int hresult, PutValueRequest request)
        {
            // All values are fixed at construction.
            this.Result = result;
            this.Request = request;
            this.HResult = hresult;
        }
    }
}
