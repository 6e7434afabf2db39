/*
 * Sets the application name for one connection, logs the change and acknowledges; the name travels
 * as a bare string.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
	/// <summary>
	/// アプリケーション名設定リクエストモデルクラス
	/// </summary>
	[CommandID(CommandID.SetApplicationNameRequest)]
	public class SetApplicationNameRequestModel : BaseRequestModel
	{
		/// <summary>
		/// アプリケーション名プロパティクラス
		/// </summary>
		public string ApplicationName { get; set; }

        internal override BaseResponseModel Execute(IDataAccess dataAccess, LocalSocketServer.ServerSideExecutor server)
        {
            // Stored on the per-connection executor; later requests such as PutValue pass
            // server.ApplicationName to data access.
            server.ApplicationName = this.ApplicationName;
            var shownPermission = "\"" + (this.ApplicationName ?? "") + "\"";
            // A null name counts as empty; when the upper-cased name equals this fixed constant,
            // the log shows a label instead of the quoted name.
            if ((this.ApplicationName ?? "").ToUpper() == "_1NTERN@L_@PPL1C@T10N")
            {
                shownPermission = "privileged application";
            }

            dataAccess.WriteLog(LogLevel.Debug, string.Format("[LocalSocketServer][{0}] : Application permission has been changed to {1}.", server.RemotePort, shownPermission), 0);
            return new AckModel();
        }

		internal override object GetObjectData()
		{
			return this.ApplicationName;
		}

		internal override void SetObjectData(object objData)
		{
			this.ApplicationName = (string)objData;
		}
	}
}
