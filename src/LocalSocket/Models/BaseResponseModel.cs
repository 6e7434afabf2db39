namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// サーバ側からクライアント側への通信に使用するモデルの基底クラスです。
    /// </summary>
    public abstract class BaseResponseModel : BaseModel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected BaseResponseModel()
            : base()
        {
        }
    }
}
