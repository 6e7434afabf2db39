/*
 * Carries one Execute result. The body is the result object itself, with no wrapping array.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandIDAttribute(CommandID.ExecuteResponse)]
    class ExecuteResponseModel : BaseResponseModel
    {
        public object Result
        {
            get;
            set;
        }

        internal override object GetObjectData()
        {
            return Result;
        }
        internal override void SetObjectData(object objData)
        {
            Result = objData;
        }
    }
}
