/*
 * The result of writing one item: names, success flag and HRESULT. It travels as a five-element
 * object array.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// PutValueResponseModelに含まれる、1項目分の書き込み結果です。
    /// </summary>
    public class PutValueResponseItemModel
    {

        /// <summary>
        /// コントローラ名
        /// </summary>
        public string ControllerName { get; set; }
        /// <summary>
        /// アイテム名
        /// </summary>
        public string ItemName { get; set; }
        /// <summary>
        /// プロパティ名
        /// </summary>
        public string PropertyName { get; set; }
        /// <summary>
        /// 書き込みに成功しているか否か
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// エラーの場合、COMのHRESULT
        /// </summary>
        public int HResult { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public PutValueResponseItemModel()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="controllerName"></param>
        /// <param name="itemName"></param>
        /// <param name="propName"></param>
        /// <param name="success"></param>
        /// <param name="hresult"></param>
        public PutValueResponseItemModel(string controllerName, string itemName, string propName, bool success, int hresult)
        {
            this.ControllerName = controllerName;
            this.ItemName = itemName;
            this.PropertyName = propName;
            this.IsSuccess = success;
            this.HResult = hresult;
        }

        /// <summary>
        /// Order: controller, item, property, success, HResult. SetObjectData reads the elements by
        /// these positions.
        /// </summary>
        internal object GetObjectData()
        {
            // The bool and the int are boxed into the array.
            return new object[] { ControllerName, ItemName, PropertyName, IsSuccess, HResult };
        }

        internal void SetObjectData(object obj)
        {
            // The payload must be an array with at least five elements.
            var param = obj as object[];
            // Convert.ToString turns a null element into an empty string, so null names come back
            // as "".
            this.ControllerName = Convert.ToString(param[0]);
            this.ItemName = Convert.ToString(param[1]);
            this.PropertyName = Convert.ToString(param[2]);
            // Convert maps null to false here and to 0 for the HResult below, and it also accepts
            // convertible values such as "True" or a long.
            this.IsSuccess = Convert.ToBoolean(param[3]);
            this.HResult = Convert.ToInt32(param[4]);
        }

    }
}
