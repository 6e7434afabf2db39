/*
 * Carries a batch of put-value items, turns each into a data-access request, submits the whole
 * batch in one call, and maps every result back into a response item. The item list round-trips as
 * an object array of per-item payloads in list order. Subclasses choose the response type through
 * CreateResponse.
 */
using System.Collections.Generic;
using System.Linq;

using ORiN2.ManagedCAO;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
	/// <summary>
	/// PutValueリクエストモデルプロパティクラス
	/// </summary>
	[CommandID(CommandID.PutValueRequest)]
	public class PutValueRequestModel : BaseRequestModel
	{
		/// <summary>
		/// PutValueリクエストアイテムリスト<BR/>
		/// </summary>
        public List<PutValueRequestItemModel> ItemList { get; private set; }

		/// <summary>
		/// PutValueリクエストモデルコンストラクタ
		/// </summary>
		public PutValueRequestModel()
		{
			// The setter is private, so this list is created once and later only cleared and
			// refilled.
			ItemList = new List<PutValueRequestItemModel>();
		}
		internal override object GetObjectData()
		{
			List<object> requestList = new List<object>();
			foreach (var item in ItemList)
			{
				requestList.Add(item.GetObjectData());
			}
			return requestList.ToArray();
		}

		internal override void SetObjectData(object objData)
		{
			// Clearing first makes repeated deserialization replace the items rather than append;
			// a null or non-array payload makes the loop throw.
			ItemList.Clear();
			var objList = objData as object[];
			foreach (var obj in objList)
			{
				var item = new PutValueRequestItemModel();
				item.SetObjectData(obj);
				ItemList.Add(item);
			}
		}

		/// <summary>
		/// PutValue応答モデルを生成します。サブクラスでオーバーライドしてPutValueExResponce等も返せるようにします
		/// </summary>
		/// <returns></returns>
        protected virtual PutValueResponseModel CreateResponse()
        {
            return new PutValueResponseModel();
        }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            var response = CreateResponse();

            var reqs = new List<PutValueRequest>();
            foreach (var item in ItemList)
            {
                // Each value passes through CaoUtility.ConvertDecimalToCy before sending; the
                // delay flag and delay time are forwarded as given.
                reqs.Add(new PutValueRequest(
                    item.ControllerName,
                    item.ItemName,
                    item.Property,
                    CaoUtility.ConvertDecimalToCy(item.Value),
                    item.IsDelay,
                    item.DelayTime));
            }

            // Response items come from each result's echoed request, so their order and count
            // follow what PutValue returns, not ItemList.
            var resultArray = dataAccess.PutValue(server.ApplicationName, reqs);
            foreach (var result in resultArray)
            {
                response.ItemList.Add(new PutValueResponseItemModel(result.Request.ControllerName, result.Request.ItemName, result.Request.PropertyName, result.Result, result.HResult));
            }
            return response;
        }
	}
}
