/*
 * Response payload for GetItemNameResponse that carries a list of item names. GetObjectData sends
 * the list as a string array, or null when no list is set. SetObjectData keeps the payload only if
 * it is a string array and otherwise sets the list to null.
 */
using System.Collections.Generic;
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandIDAttribute(CommandID.GetItemNameResponse)]
    class GetItemNamesResponseModel : BaseResponseModel
    {
        #region Attributes

        /// <summary>
        /// アイテム名のリストを取得、または、設定する
        /// </summary>
        public IList<string> ItemNames { get; set; }

        #endregion

        #region Methods

        internal override object GetObjectData()
        {
            if (ItemNames != null)
            {
                return ItemNames.ToArray();
            }

            return null;
        }

        internal override void SetObjectData(object objData)
        {
            ItemNames = objData as string[];
        }

        #endregion
    }
}
