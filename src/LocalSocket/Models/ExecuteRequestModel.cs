/*
 * Request to run a named command on a controller. The body is a three-element object array of
 * controller name, command and arguments. Execute answers with an ExecuteResponseModel, or with an
 * ErrorModel when the result cannot be sent.
 */
using System;
using ORiN2.ManagedCAO;
using System.Runtime.InteropServices;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandIDAttribute(CommandID.ExecuteRequest)]
    class ExecuteRequestModel : BaseRequestModel
    {
        public string ControllerName
        {
            get;
            set;
        }
        public string Command
        {
            get;
            set;
        }
        public Object Args
        {
            get;
            set;
        }

        internal override object GetObjectData()
        {
            return new object[] { ControllerName, Command, Args };
        }
        internal override void SetObjectData(object objData)
        {
            var items = objData as Object[];
            // A null name or command becomes an empty string through Convert.ToString.
            ControllerName = Convert.ToString(items[0]);
            Command = Convert.ToString(items[1]);
            Args = items[2];
        }
        protected virtual ExecuteResponseModel CreateResponse()
        {
            return new ExecuteResponseModel();
        }
        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            var res = CreateResponse();
            var result = dataAccess.Execute(server.ApplicationName,ControllerName, Command, ORiN2.ManagedCAO.CaoUtility.ConvertDecimalToCy(Args));
            // The check uses the response's serializer, chosen by CreateResponse. An unsupported
            // result is reported as an ArgumentException's message and HRESULT instead of being
            // thrown.
            if (IsValidValueType(res, result) == false)
            {
                var ex = new ArgumentException();
                return new ErrorModel
                {
                    ErrorMsg = ex.Message,
                    HResult = Marshal.GetHRForException(ex),
                };
            }
            res.Result = result;
            return res;
        }
    }
}
