// Part of the stand-in for the host data server: reads the project file (plain XML, see
// example/Sample.orin.xml) into what the host hands to the plug-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CaoSQLExternalTriggerDispatcher;

namespace Host
{
    public class ProjectFile
    {
        public DataAccess DataAccess { get; } = new DataAccess();
        public PluginInitInfo InitInfo { get; private set; }
        public Dictionary<string, XElement> Triggers { get; } = new Dictionary<string, XElement>();
        public DBInfo DBInfo { get; private set; }

        /// <summary>An int, a double or a bool when the text reads as one, else the text.</summary>
        public static object ParseValue(string text)
        {
            int i;
            double d;
            bool b;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            if (bool.TryParse(text, out b)) return b;
            return text;
        }

        /// <summary>Element name as Key, text as Value, child elements as the nested DataMap.</summary>
        private static void Fill(PluginConfigMap map, IEnumerable<XElement> elements)
        {
            foreach (var element in elements)
            {
                var info = new PluginConfigInfo { Key = element.Name.LocalName, Value = element.HasElements ? null : element.Value };
                Fill(info, element.Elements());
                List<PluginConfigInfo> list;
                if (!map.DataMap.TryGetValue(info.Key, out list))
                {
                    map.DataMap[info.Key] = list = new List<PluginConfigInfo>();
                }
                list.Add(info);
            }
        }

        public static ProjectFile Load(string path)
        {
            var project = new ProjectFile();
            var root = XDocument.Load(path).Root;
            var access = project.DataAccess;
            foreach (var controller in root.Elements("Controller"))
            {
                access.Controllers[(string)controller.Attribute("Name")] = controller.Elements("Item")
                    .Select(x => new DataAccess.Item { Name = (string)x.Attribute("Name"), Value = ParseValue((string)x.Attribute("Value") ?? "") }).ToList();
            }
            var history = root.Element("History");
            if (history != null)
            {
                access.HistoryEnabled = (string)history.Attribute("Enabled") == "1";
                access.HistoryConnectionString = (string)history.Attribute("ConnectionString");
                access.HistoryTables.AddRange(history.Elements("Table").Select(x => (string)x.Attribute("Name")));
                access.HistoryMaxCounts.AddRange(history.Elements("Table").Select(x => (int)x.Attribute("MaxCount")));
            }
            foreach (var setting in root.Elements("Setting"))
            {
                access.CommonSettings[(string)setting.Attribute("Type") + "/" + (string)setting.Attribute("Name") + "/" + (string)setting.Attribute("Key")] = setting.Value;
            }
            project.InitInfo = new PluginInitInfo
            {
                ConfigFilePath = System.IO.Path.GetFullPath(path),
                Lcid = CultureInfo.InvariantCulture.LCID,
                DataAccess = access,
                // Stored under upper-case names, as GetCommonConnectionStringInfo looks them up.
                CommonConnectionStringMap = root.Elements("Connection").ToDictionary(
                    x => ((string)x.Attribute("Name")).ToUpper(),
                    x => new CommonConnectionStringInfo((ConnectionType)Enum.Parse(typeof(ConnectionType), (string)x.Attribute("Type")), x.Value)),
            };
            Fill(project.InitInfo, root.Elements("PluginData").Elements());
            foreach (var trigger in root.Elements("Trigger"))
            {
                project.Triggers[(string)trigger.Attribute("Id")] = trigger;
            }
            var recovery = root.Element("DBRecovery");
            if (recovery != null)
            {
                project.DBInfo = new DBInfo
                {
                    IsAutoRecoveryEnabled = (string)recovery.Attribute("Enabled") == "1",
                    AutoRecoveryInterval = (int)recovery.Attribute("Interval"),
                    InsertInterval = (int?)recovery.Attribute("InsertInterval") ?? 0,
                    DBConfigList = recovery.Elements("Action").Select(x => new DBConfigInfo
                    {
                        ActionID = (string)x.Attribute("Id"),
                        ControllerName = (string)x.Attribute("Controller"),
                        ConnectionString = (string)x.Attribute("ConnectionString"),
                        TableName = (string)x.Attribute("Table"),
                        ColumnNameList = ((string)x.Attribute("Columns")).Split(',').ToList(),
                    }).ToList(),
                };
            }
            return project;
        }

        /// <summary>The trigger's definition as the host hands it to DispatchTrigger.</summary>
        public PluginConfigData CreateConfigData(string triggerId, uint sequenceNo)
        {
            var trigger = Triggers[triggerId];
            var data = new PluginConfigData
            {
                TriggerID = triggerId,
                FullName = (string)trigger.Attribute("FullName"),
                FileName = (string)trigger.Attribute("File"),
                ControllerName = (string)trigger.Attribute("Controller"),
                Description = (string)trigger.Attribute("Description"),
                ExecuteSequenceNo = sequenceNo,
            };
            Fill(data, trigger.Elements());
            return data;
        }
    }
}
