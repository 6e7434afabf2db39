/*
 * Describes one write within a PutValueRequestModel: controller, item, property, value and an
 * optional delay. GetObjectData packs these into a six-element object array for transport, and
 * SetObjectData rebuilds the model from it.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// PutValueRequestModelのサブアイテムのモデルクラスです。
    /// </summary>
    public class PutValueRequestItemModel
    {
        /// <summary>
        /// The parameterless constructor is used when the object is rebuilt through SetObjectData,
        /// which fills the properties after construction.
        /// </summary>
        public PutValueRequestItemModel()
        {
        }

        private PutValueRequestItemModel(string controllerName, string itemName, string propertyName, object value, bool isDelay, int delayTime)
        {
            ControllerName = controllerName;
            ItemName = itemName;
            Property = propertyName;
            Value = value;
            IsDelay = isDelay;
            DelayTime = delayTime;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="controllerName"></param>
        /// <param name="itemName"></param>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public PutValueRequestItemModel(string controllerName, string itemName, string propertyName, object value)
            :this(controllerName, itemName, propertyName, value, false, 0)
        {
        }

        /// <summary>
        /// Delayed writes always target the "Value" property and set IsDelay. For example, ("C",
        /// "I", 5, 100) gives Property "Value" and DelayTime 100.
        /// </summary>
        public PutValueRequestItemModel(string controllerName, string itemName, object value, int delayTime)
            :this(controllerName, itemName, "Value", value, true, delayTime)
        {
        }


        /// <summary>
        /// Controller名を取得します。
        /// </summary>
        public string ControllerName
        {
            get;
            set;
        }

        /// <summary>
        /// Item名を取得します。
        /// </summary>
        public string ItemName
        {
            get;
            set;
        }

        /// <summary>
        /// Property名を取得します。
        /// </summary>
        public string Property
        {
            get;
            set;
        }

        /// <summary>
        /// 値を取得します。
        /// </summary>
        public object Value
        {
            get;
            set;
        }

        public bool IsDelay
        {
            get;
            set;
        }

        public int DelayTime
        {
            get;
            set;
        }

        internal object GetObjectData()
        {
            // The element order is the wire format, and SetObjectData reads it back by the same
            // indexes.
            return new object[] { this.ControllerName, this.ItemName, this.Property, this.Value, this.IsDelay, this.DelayTime };
        }

        internal void SetObjectData(object obj)
        {
            // Expects an object array of at least six elements. The Convert calls turn null
            // entries into "", false and 0, while Value is kept exactly as received.
            object[] arr = obj as object[];
            this.ControllerName = Convert.ToString(arr[0]);
            this.ItemName = Convert.ToString(arr[1]);
            this.Property = Convert.ToString(arr[2]);
            this.Value = arr[3];
            this.IsDelay = Convert.ToBoolean(arr[4]);
            this.DelayTime = Convert.ToInt32(arr[5]);
        }
    }

}
