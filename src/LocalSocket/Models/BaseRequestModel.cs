namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// サーバのリクエスト受付口へのリクエストに使用するモデルの基底クラスです。
    /// </summary>
    public abstract class BaseRequestModel : BaseModel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected BaseRequestModel()
            : base()
        {
        }
        /// <summary>
        /// 処理を実行する
        /// </summary>
        /// <param name="dataAccess">データアクセス</param>
        /// <param name="server">サーバサイドの実行クラス</param>
        /// <returns>クライアント側へのレスポンス</returns>
        internal abstract BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server);
    }
}
