/*
 * Response payload holding a single bool; GetObjectData boxes it, and SetObjectData unboxes it,
 * throwing if the payload is null or not a bool.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandID(CommandID.HistoryGetEnableResponse)]
    [Serializable]
    internal class HistoryIsEnableResponseModel : BaseResponseModel
    {
        public bool IsEnabled { get; set; }

        internal override object GetObjectData()
        {
            return IsEnabled;
        }

        internal override void SetObjectData(object objData)
        {
            IsEnabled = (bool)objData;
        }

    }
}
