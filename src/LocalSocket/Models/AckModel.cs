namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandIDAttribute(CommandID.AckResponse)]
    class AckModel : BaseResponseModel
    {
        /// <summary>
        /// An ack has no body; it is sent as a null value inside the frame.
        /// </summary>
        internal override object GetObjectData()
        {
            return null;
        }
        internal override void SetObjectData(object objData)
        {
        }
    }
}
