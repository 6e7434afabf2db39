/*
 * Differs from the GetValue response only in the serializer it creates for values.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// PLCの配列オブジェクトに対応した読み込みレスポンスモデルです。
    /// </summary>
    [CommandID(CommandID.GetValueExResponse)]
    public class GetValueExResponseModel : GetValueResponseModel
    {
        /// <summary>
        /// シリアライザの作成
        /// </summary>
        /// <returns></returns>
        protected override BaseModel.ISerializer CreateSerializer()
        {
            // A new multi-rank array serializer is made on each call.
            return new BaseModel.MultiRankArraySerializer();
        }
    }
}
