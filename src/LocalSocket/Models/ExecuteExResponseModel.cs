/*
 * Execute response whose serializer supports multi-rank arrays, so multi-dimensional results pass
 * IsValidValueType.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandIDAttribute(CommandID.ExecuteExResponse)]
    class ExecuteExResponseModel : ExecuteResponseModel
    {
        protected override ISerializer CreateSerializer()
        {
            return new MultiRankArraySerializer();
        }
    }
}
