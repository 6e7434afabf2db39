/*
 * An extended put-value request that runs the base request's Execute unchanged but swaps in a
 * serializer that handles multi-rank arrays and answers with the extended response type.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
	/// <summary>
	/// PutValueリクエストモデルプロパティクラス
	/// </summary>
	[CommandID(CommandID.PutValueExRequest)]
	public class PutValueExRequestModel : PutValueRequestModel
	{
        /// <summary>
        /// Putの配列がシリアライズできて配列が入ってしまった時にえらーを吐かないためにシリアライザを差し替える
        /// ただしPutValueでは後方互換性のために多次元配列を入れても無視する
        /// </summary>
        /// <returns></returns>
        protected override ISerializer CreateSerializer()
        {
            return new MultiRankArraySerializer();
        }

        /// <summary>
        /// PutValueExでは多次元配列が値要素とのコンテナとして送られてくる可能性があるのでそれに対応するPutValueExResponceを返せるようにする
        /// </summary>
        /// <returns></returns>
        protected override PutValueResponseModel CreateResponse()
        {
            // The base Execute fills this object's ItemList exactly as it does for the plain
            // response.
            return new PutValueExResponseModel();
        }

	}
}
