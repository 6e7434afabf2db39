/*
 * Carries a controller state-change event: a controller name and an integer state, packed into a
 * two-element object array for transport and read back from it in the same order.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
  [CommandID(CommandID.OnChangeState)]
  internal class ChangeStateEventModel : BaseResponseModel, IEventSource
  {
    /// <summary>
    /// The event concerns a whole controller, so the explicit IEventSource item name is empty.
    /// </summary>
    string IEventSource.ItemName { get { return string.Empty; } }

    public string ControllerName { get; set; }

    public int State { get; set; }

    public ChangeStateEventModel()
    {
    }
    public ChangeStateEventModel(string ctrlName, int state)
    {
      this.ControllerName = ctrlName;
      this.State = state;
    }

    internal override object GetObjectData()
    {
      return new object[] { this.ControllerName, this.State };
    }

    internal override void SetObjectData(object objData)
    {
      var objList = objData as object[];
      this.ControllerName = Convert.ToString(objList[0]);
      this.State = Convert.ToInt32(objList[1]);
    }
  }
}
