/*
 * Holds the event-subscription request and two pushed event models. The request carries no
 * payload; executing it registers this connection for events on the server side and acknowledges.
 * Keep-alive events also carry nothing and report empty controller and item names. Message events
 * carry a controller name plus seven message fields, packed as an eight-element array whose order
 * both serialization methods must share.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// イベント登録リクエストモデルクラス
    /// </summary>
    [CommandID(CommandID.RegistEventRequest)]
    internal class RegistEventRequestModel : BaseRequestModel
    {
        internal override object GetObjectData()
        {
            // The request has no fields, so it sends null and SetObjectData ignores whatever
            // arrives.
            return null;
        }

        internal override void SetObjectData(object objData)
        {
        }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // Registration happens on this connection's ServerSideExecutor; the reply is a plain
            // acknowledgement with no data.
            server.AddEvent();
            return new AckModel();
        }
    }

    /// <summary>
    /// Keepアライブモデルクラス
    /// </summary>
    [CommandID(CommandID.KeepAlive)]
    internal class KeepAliveModel : BaseResponseModel, IEventSource
    {
        /// <summary>
        /// A keep-alive is tied to no controller or item, so both explicit IEventSource names are
        /// empty.
        /// </summary>
        string IEventSource.ControllerName { get { return string.Empty; } }
        string IEventSource.ItemName { get { return string.Empty; } }
        internal override object GetObjectData()
        {
            return null;
        }

        internal override void SetObjectData(object objData)
        {
        }
    }

    /// <summary>
    /// CaoSQLエラーイベントモデルクラス
    /// </summary>
    [CommandID(CommandID.OnMessage)]
    public class CaoSQLMessageEventModel : BaseResponseModel, IEventSource
    {
        /// <summary>
        /// コントローラ名プロパティクラス
        /// </summary>
        public string ControllerName { get; set; }

        /// <summary>
        /// Message events name a controller but no item.
        /// </summary>
        string IEventSource.ItemName { get { return string.Empty; } }

        /// <summary>
        /// CaoSQLエラーイベントモデルコンストラクタ
        /// </summary>
        public CaoSQLMessageEventModel() { }

        /// <summary>
        /// CaoSQLエラーイベントモデルコンストラクタ
        /// </summary>
        public CaoSQLMessageEventModel(string controllerName, object datetime, string desc, string dest, int number, int serialNumber, string src, object value)
        {
            this.ControllerName = controllerName;
            this.DateTime = datetime;
            this.Description = desc;
            this.Destination = dest;
            this.Number = number;
            this.SerialNumber = serialNumber;
            this.Source = src;
            this.Value = value;
        }

        /// <summary>
        /// Date and value stay untyped objects and are copied without any conversion in both
        /// directions.
        /// </summary>
        public object DateTime { get; set; }

        public string Description { get; set; }

        public string Destination { get; set; }

        public int Number { get; set; }

        public int SerialNumber { get; set; }

        public string Source { get; set; }

        public object Value { get; set; }

        internal override object GetObjectData()
        {
            return new object[] 
            {
                this.ControllerName,
                this.DateTime,
                this.Description,
                this.Destination,
                this.Number,
                this.SerialNumber,
                this.Source,
                this.Value
            };
        }

        internal override void SetObjectData(object objData)
        {
            // Index order must match GetObjectData: 0 controller, 1 date, 2 description, 3
            // destination, 4 number, 5 serial number, 6 source, 7 value; a shorter array throws
            // IndexOutOfRangeException.
            var objList = objData as object[];
            this.ControllerName = Convert.ToString(objList[0]);
            this.DateTime = objList[1];
            this.Description = Convert.ToString(objList[2]);
            this.Destination = Convert.ToString(objList[3]);
            this.Number = Convert.ToInt32(objList[4]);
            this.SerialNumber = Convert.ToInt32(objList[5]);
            this.Source = Convert.ToString(objList[6]);
            this.Value = objList[7];
        }
    }
}
