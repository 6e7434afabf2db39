/*
 * Records one trigger type found by preloading: its DLL path relative to the trigger folder, its
 * full type name, the loaded assembly and its alternate names. CreateInstance makes a new object
 * of that type on each call.
 */
namespace CaoSQLExternalTriggerDispatcher
{
    class TriggerAssemblyInfoModel
    {
        public string FileName
        {
            get;
            set;
        }
        public string FullName
        {
            get;
            set;
        }
        public string[] AltNames
        {
            get;
            set;
        }
        public System.Reflection.Assembly Assembly
        {
            get;
            set;
        }

        public TriggerAssemblyInfoModel()
        {
            // 何もしない
        }

        public TriggerAssemblyInfoModel(string fileName, string fullName, System.Reflection.Assembly assembly, string[] altNames)
        {
            this.FileName = fileName;
            this.FullName = fullName;
            this.Assembly = assembly;
            this.AltNames = altNames;
        }

        public TriggerActionBase CreateInstance()
        {
            // "as" gives null when the type is not found or is not a TriggerActionBase, and
            // GetTriggerInstance then returns null.
            return Assembly.CreateInstance(this.FullName) as TriggerActionBase;
        }

    }
}
