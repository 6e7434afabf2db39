/*
 * A read request holding a list of controller, item and property targets. Its payload is an object
 * array with one entry per item, in list order. Execute turns the items into one batch, calls
 * GetValue once, and maps each result into a response item. A successful result whose value the
 * response cannot carry becomes a failure. CreateResponse is the hook that lets a subclass choose
 * the response type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// 読み込み要求メッセージモデル
    /// </summary>
    [CommandID(CommandID.GetValueRequest)]
    public class GetValueRequestModel : BaseRequestModel
    {
        /// <summary>
        /// 要求一覧
        /// </summary>
        public List<GetValueRequestItemModel> ItemList { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public GetValueRequestModel()
        {
            // The list is created here and its setter is private, so ItemList is never null.
            this.ItemList = new List<GetValueRequestItemModel>();
        }
        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            // Each item gives its own payload; the array keeps the list order.
            List<object> list = new List<object>();
            foreach (var item in ItemList)
            {
                list.Add(item.GetObjectData());
            }
            return list.ToArray();
        }
        /// <summary>
        /// メッセージオブジェクトをデータから初期化します
        /// </summary>
        /// <param name="objData"></param>
        internal override void SetObjectData(object objData)
        {
            // The payload must be an object array as made by GetObjectData. The list is cleared
            // first, so repeated calls replace the items instead of adding to them.
            var list = objData as object[];
            this.ItemList.Clear();
            // A new item model is made and filled from each element.
            foreach (var item in list)
            {
                var req = new GetValueRequestItemModel();
                req.SetObjectData(item);
                this.ItemList.Add(req);
            }
        }

        /// <summary>
        /// レスポンスモデルを作成
        /// </summary>
        /// <returns></returns>
        protected virtual GetValueResponseModel CreateResponse()
        {
            return new GetValueResponseModel();
        }

        /// <summary>
        /// メッセージ作成メソッド
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // Called before any items are added, so a subclass decides the response type and, with
            // it, which values pass the check below.
            var response = CreateResponse();

            var requests = new List<GetValueRequest>();
            foreach (var item in ItemList)
            {
                // Each item becomes one request with the same controller, item and property names.
                requests.Add(new GetValueRequest(item.ControllerName, item.ItemName, item.Property));
            }

            // One call for the whole batch. The response items follow the order of the returned
            // results.
            var getValueResult = dataAccess.GetValue(server.ApplicationName, requests);

            foreach (var result in getValueResult)
            {
                var responseItem = new GetValueResponseItemModel(result.Request.ControllerName, result.Request.ItemName, 
                    result.Request.PropertyName, result.Result, result.Value, result.HResult);
                // Only successful results are checked. A failed result keeps its own HResult and
                // value.
                if (responseItem.IsSuccess && !IsValidValueType(response, result.Value))
                { // シリアライズしたモデル未対応のデータ型の場合エラー返却
                    responseItem.IsSuccess = false;
                    responseItem.Value = null;
                    // The item takes the HRESULT of an ArgumentException (COR_E_ARGUMENT,
                    // 0x80070057), and its value is cleared so that nothing unserializable is
                    // sent.
                    responseItem.HResult = System.Runtime.InteropServices.Marshal.GetHRForException(new ArgumentException());
                }
                response.ItemList.Add(responseItem);
            }

            return response;
        }
    }
}
