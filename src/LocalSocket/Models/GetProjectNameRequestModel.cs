/*
 * Request with no payload, tagged with the GetProjectNameRequest command id. Both data methods
 * carry nothing. Execute asks the server-side executor for the project name and wraps it in a
 * GetProjectNameResponseModel.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandIDAttribute(CommandID.GetProjectNameRequest)]
    class GetProjectNameRequestModel : BaseRequestModel
    {
        #region Methods

        internal override object GetObjectData()
        {
            return null;
        }

        internal override void SetObjectData(object objData)
        {
        }
        
        internal override BaseResponseModel Execute(IDataAccess dataAccess , LocalSocketServer.ServerSideExecutor server)
        {
            var projName = server.GetProjectName();

            return new GetProjectNameResponseModel(projName);
        }

        #endregion
    }
}
