/*
 * Describes one controller, item and property to read. It is not a socket model itself; its object
 * array is nested inside a larger message body, and GetValueResponseItemModel extends that array
 * with result fields.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// 値取得のリクエスト要素内の、個別パーツ情報を表すモデルです。
    /// </summary>
    public class GetValueRequestItemModel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GetValueRequestItemModel()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="controllerName">対象コントローラ</param>
        /// <param name="itemName">対象アイテム</param>
        /// <param name="prop">プロパティ</param>
        public GetValueRequestItemModel(string controllerName, string itemName, string prop)
        {
            ControllerName = controllerName;
            ItemName = itemName;
            Property = prop;
        }
        /// <summary>
        /// 対象コントローラ名を取得または設定します。
        /// </summary>
        public string ControllerName
        {
            get;
            set;
        }
        /// <summary>
        /// 対象パーツ名を取得または設定します。
        /// </summary>
        public string ItemName
        {
            get;
            set;
        }
        /// <summary>
        /// 対象プロパティを取得または設定します。
        /// </summary>
        public string Property
        {
            get;
            set;
        }
        /// <summary>
        /// レスポンスモデルの要素数を取得します。
        /// </summary>
        /// <returns>要素数</returns>
        internal virtual int GetArgCount()
        {
            // Number of elements this class writes. The response subclass uses it as the index
            // where its own fields start.
            return 3;
        }
        internal virtual object[] GetObjectData()
        {
            // The order is fixed: controller name at 0, item name at 1, property at 2.
            return new object[] { 
                ControllerName, 
                ItemName, 
                Property,
            };
        }
        internal virtual void SetObjectData(object objData)
        {
            // Null elements become empty strings through Convert.ToString.
            var items = objData as Object[];
            ControllerName = Convert.ToString(items[0]);
            ItemName = Convert.ToString(items[1]);
            Property = Convert.ToString(items[2]);
        }
    }
}
