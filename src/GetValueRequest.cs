/*
 * Immutable description of one value read, naming the controller, item and property, all fixed by
 * the constructor.
 */
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// GetValueの情報
    /// </summary>
    public class GetValueRequest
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
        /// constructor
        /// </summary>
        /// <param name="controllerName"></param>
        /// <param name="itemName"></param>
        /// <param name="propertyName"></param>
        public GetValueRequest(string controllerName, string itemName, string propertyName)
        {
            this.ControllerName = controllerName;
            this.ItemName = itemName;
            this.PropertyName = propertyName;
        }
        /// <summary>
        /// Used for controller-level properties. The item name is empty, so ("C", "State") prints
        /// as "C//State".
        /// </summary>
        public GetValueRequest(string controllerName, string propertyName) : this(controllerName, string.Empty, propertyName) { }
        /// <summary>
        /// フォーマットした文字列を返却します。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Joins the three names with "/". string.Join turns a null name into an empty segment.
            return string.Join("/", new string[] { this.ControllerName, this.ItemName, this.PropertyName });
        }
    }
}
