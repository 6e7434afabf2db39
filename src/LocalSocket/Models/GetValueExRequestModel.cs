/*
 * Works exactly like a GetValue request, except that its response hook returns the Ex response
 * type.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// 配列対応した読み込み要求メッセージモデル
    /// <exclude/>
    /// </summary>
    [CommandID(CommandID.GetValueExRequest)]
    public class GetValueExRequestModel : GetValueRequestModel
    {
        /// <summary>
        /// レスポンスモデルを作成
        /// </summary>
        /// <returns></returns>
        protected override GetValueResponseModel CreateResponse()
        {
            // Execute builds this response and passes it to its value-type check, so the Ex rules
            // apply.
            return new GetValueExResponseModel();
        }
    }
}
