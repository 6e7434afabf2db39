/*
 * Carries a history-table index as its whole payload and, when executed, asks
 * IDataAccess.HistoryGetMaxCount for that index under the server's application name, returning the
 * count in a response model.
 */
using System;
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandID(CommandID.HistoryGetMaxCountRequest)]
    internal class HistoryGetMaxCountRequestModel : BaseRequestModel
    {
        public int Index { get; set; }

        #region implement methods

        override internal BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            return new HistoryGetMaxCountResponseModel() { Count = dataAccess.HistoryGetMaxCount(server.ApplicationName, this.Index) };
        }

        override internal object GetObjectData()
        {
            return this.Index;
        }

        override internal void SetObjectData(object objData)
        {
            // Unboxing cast, so it throws unless objData is a boxed int.
            this.Index = (int)objData;
        }

        #endregion
    }
}
