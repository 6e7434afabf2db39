/*
 * Carries one command string as its payload and runs it through the data-access layer under the
 * server's application name. It then turns the resulting ADO recordset into a jagged array for the
 * response: a header row of field names, then one object array of values per record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ADODB;
using System.Runtime.InteropServices;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandID(CommandID.HistoryExecuteRequest)]
    [Serializable]
    internal class HistoryExecuteRequestModel : BaseRequestModel
    {
        public string Command { get; set; }

        internal override object GetObjectData()
        {
            return Command;
        }

        /// <summary>
        /// A null payload gives a null Command; any non-string payload throws InvalidCastException.
        /// </summary>
        internal override void SetObjectData(object objData)
        {
            Command = (string)objData;
        }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            object result = null;
            object resultArray = null;
            try
            {
                //レコードセットを配列化して返却
                List<object> resultList = new List<object>();
                result = dataAccess.HistoryExecute(server.ApplicationName, Command); //コマンド実行

                ADODB.Recordset recordset = result as ADODB.Recordset;
                // A result that is not a Recordset is rejected by throwing, and the finally block
                // still releases it if it is a COM object.
                if (recordset == null)
                {
                    throw new InvalidCastException();
                }
                // A closed recordset leaves resultArray null, so the response carries a null
                // Result instead of an empty array.
                if (recordset.State != (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    List<string> headerList = new List<string>();
                    for (int i = 0; i < recordset.Fields.Count; i++)
                    {
                        headerList.Add(recordset.Fields[i].Name);
                    }
                    // Example: two fields and three records give a four-element array, with the
                    // header first.
                    resultList.Add(headerList.ToArray());
                    while (!recordset.EOF)
                    {
                        object[] fields = new object[recordset.Fields.Count];
                        for (int i = 0; i < recordset.Fields.Count; i++)
                        {
                            fields[i] = recordset.Fields[i].Value;
                        }
                        resultList.Add(fields);
                        recordset.MoveNext();
                    }
                    resultArray = resultList.ToArray();
                }
                HistoryExecuteResponseModel response = new HistoryExecuteResponseModel();
                response.Result = resultArray;
                return response;
            }
            finally
            {
                // Releases the COM result on every exit path, including the throws above.
                if (result != null && result.GetType().IsCOMObject)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(result); 
                }
            }
        }

    }
}
