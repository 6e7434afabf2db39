/*
 * Request with a null body that makes the server executor remove its event registration, answered
 * with an acknowledgement.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandIDAttribute(CommandID.UnregistEventRequest)]
    class UnregistEventRequestModel : BaseRequestModel
    {
        internal override object GetObjectData()
        {
            return null;
        }
        internal override void SetObjectData(object objData)
        {
        }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            server.RemoveEvent();
            return new AckModel();
        }
    }
}
