/*
 * Carries a controller name and an item name as the payload of the OnChangeItem event.
 * GetObjectData packs them into a two-element string array, controller first and item second, and
 * SetObjectData reads them back from the same positions, so both sides depend on that order.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    [CommandIDAttribute(CommandID.OnChangeItem)]
    class ChangeItemEventModel : BaseResponseModel ,IEventSource
    {
        #region Attributes

        public string ControllerName { get; set; }

        public string ItemName { get; set; }

        #endregion

        #region Constructors

        public ChangeItemEventModel()
        {
        }

        public ChangeItemEventModel(string ctrlName, string itemName)
        {
            this.ControllerName = ctrlName;
            this.ItemName = itemName;
        }

        #endregion

        #region Methods

        internal override object GetObjectData()
        {
            return (new []{this.ControllerName , this.ItemName});
        }

        internal override void SetObjectData(object objData)
        {
            // A payload that is not a string array becomes null here, so the indexing below
            // throws, and so does an array with fewer than two elements.
            var data = objData as string[];
            this.ControllerName = data[0];
            this.ItemName = data[1];
        }

        #endregion
    }
}
