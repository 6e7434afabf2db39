/*
 * Immutable description of one value write: controller, item, property and value, plus an optional
 * delay. Every field is fixed by the constructor.
 */
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// PutValueの情報
    /// </summary>
    public class PutValueRequest
    {
        /// <summary>
        /// コントローラ名
        /// </summary>
        public string ControllerName
        {
            get;
            private set;
        }

        /// <summary>
        /// アイテム名
        /// </summary>
        public string ItemName
        {
            get;
            private set;
        }

        /// <summary>
        /// プロパティ名
        /// </summary>
        public string PropertyName
        {
            get;
            private set;
        }

        /// <summary>
        /// Value
        /// </summary>
        public object Value
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when the caller passes it explicitly. The three-argument constructor always
        /// leaves it false, with DelayTime 0.
        /// </summary>
        public bool IsDelay
        {
            get;
            private set;
        }

        public int DelayTime
        {
            get;
            private set;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="controllerName"></param>
        /// <param name="itemName"></param>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public PutValueRequest(string controllerName, string itemName, string propertyName, object value, bool isDelay = false, int delayTime = 0)
        {
            this.ControllerName = controllerName;
            this.ItemName = itemName;
            this.PropertyName = propertyName;
            this.Value = value;
            this.IsDelay = isDelay;
            this.DelayTime = delayTime;
        }
        /// <summary>
        /// Used for controller-level writes. The item name is empty, and the write is never
        /// delayed.
        /// </summary>
        public PutValueRequest(string controllerName, string propertyName, object value) : this(controllerName, string.Empty, propertyName, value, false, 0) { }
        /// <summary>
        /// フォーマットした文字列を返却します。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Value and the delay fields are left out, so writes of different values to the same
            // target print alike, for example "C/I/Value".
            return string.Join("/", new string[] { this.ControllerName, this.ItemName, this.PropertyName });
        }
    }

}
