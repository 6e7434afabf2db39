/*
 * A response carrying one project name, and the name itself is the whole payload.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// プロジェクト名取得レスポンスモデルクラス
    /// </summary>
    [CommandIDAttribute(CommandID.GetProjectNameResponse)]
    class GetProjectNameResponseModel : BaseResponseModel
    {
        /// <summary>
        /// Leaves ProjectName null until SetObjectData fills it. The setter is private, so only the
        /// constructors and SetObjectData can set it.
        /// </summary>
        public GetProjectNameResponseModel()
        { }

        internal GetProjectNameResponseModel(string prjName)
        {
            ProjectName = prjName;
        }

        /// <summary>
        /// プロジェクト名取得
        /// </summary>
        public string ProjectName { get; private set; }

        internal override object GetObjectData()
        {
            return this.ProjectName;
        }

        internal override void SetObjectData(object objData)
        {
            // A null payload gives a null name; a value that is not a string throws
            // InvalidCastException.
            this.ProjectName = (string)objData;
        }
    }
}
