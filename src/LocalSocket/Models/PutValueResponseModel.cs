/*
 * A write response holding one result per item, sent as an object array of the item payloads in
 * list order.
 */
using System.Collections.Generic;
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// 内部書き込みレスポンスモデル
    /// </summary>
    [CommandID(CommandID.PutValueResponse)]
    public class PutValueResponseModel : BaseResponseModel
    {
        /// <summary>
        /// 結果
        /// </summary>
        public List<PutValueResponseItemModel> ItemList { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public PutValueResponseModel()
        {
            // The setter is private, so the list is never null.
            this.ItemList = new List<PutValueResponseItemModel>();
        }

        /// <summary>
        /// メッセージオブジェクトを保存用データに受け渡し
        /// </summary>
        /// <returns></returns>
        internal override object GetObjectData()
        {
            // Each item adds its five-element array, in list order.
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
            // Clearing first means deserializing replaces any existing results.
            this.ItemList.Clear();
            // The payload must be an object array as made by GetObjectData.
            var list = objData as object[];
            foreach (var item in list)
            {
                var resultItem = new PutValueResponseItemModel();
                resultItem.SetObjectData(item);
                this.ItemList.Add(resultItem);
            }
        }
    }
}
