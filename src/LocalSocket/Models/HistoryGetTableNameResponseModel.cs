/*
 * A response holding one table name, which travels as the bare string payload rather than inside
 * an array.
 */
using ORiN2.ManagedCAO;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
	/// <summary>
	/// HistoryGetTable名応答モデルプロパティクラス
	/// </summary>
	[CommandID(CommandID.HistoryGetTablenameResponse)]
	internal class HistoryGetTableNameResponseModel : BaseResponseModel
	{
    /// <summary>
    /// テーブル名プロパティクラス
    /// </summary>
    public string TableName { get; set; }

    internal override object GetObjectData()
    {
      return this.TableName;
    }

    internal override void SetObjectData(object objData)
    {
      // A non-string payload makes this cast throw; a null payload stays null.
      this.TableName = (string)objData;
    }
	}
}
