/*
 * Response listing several value-read results. Its body is an object array holding one nested
 * object array per GetValueResponseItemModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// 値取得のレスポンスを表すモデルです。
    /// </summary>
    [CommandIDAttribute(CommandID.GetValueResponse)]
    public class GetValueResponseModel : BaseResponseModel
    {
        /// <summary>
        /// 値取得結果の一覧を取得します。
        /// </summary>
        public List<GetValueResponseItemModel> ItemList
        {
            get;
            private set;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GetValueResponseModel()
        {
            ItemList = new List<GetValueResponseItemModel>();
        }
        internal override object GetObjectData()
        {
            var tmpList = new List<Object>();
            foreach (var i in ItemList)
            {
                tmpList.Add(i.GetObjectData());
            }
            return tmpList.ToArray();
        }
        internal override void SetObjectData(object objData)
        {
            // Clearing first makes a repeated SetObjectData replace the list rather than add to
            // it.
            ItemList.Clear();
            var list = objData as Object[];
            // Each element must be an object array in the six-element item layout.
            foreach (var i in list)
            {
                var item = new GetValueResponseItemModel();
                item.SetObjectData(i);
                ItemList.Add(item);
            }
        }
    }
}
