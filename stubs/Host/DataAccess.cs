// Stand-in for the host data server's IDataAccess: controller values kept in memory, logs printed,
// history calls answered from the project file and the history database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CaoSQLExternalTriggerDispatcher;

namespace Host
{
    public class DataAccess : IDataAccess
    {
        /// <summary>HRESULT of an unknown controller or item (HRESULT_FROM_WIN32(ERROR_NOT_FOUND)).</summary>
        public const int E_NOT_FOUND = unchecked((int)0x80070490);
        private static readonly string[] LevelNames = { "Debug", "Info", "Warning", "Error", "Fatal" };

        /// <summary>Items by controller, in order. Controller "" holds the host's own values.</summary>
        public Dictionary<string, List<Item>> Controllers { get; } = new Dictionary<string, List<Item>> { { "", new List<Item>() } };
        public List<string> HistoryTables { get; } = new List<string>();
        public List<int> HistoryMaxCounts { get; } = new List<int>();
        public string HistoryConnectionString { get; set; }
        public bool HistoryEnabled { get; set; }
        public Dictionary<string, string> CommonSettings { get; } = new Dictionary<string, string>();
        public TextWriter Output { get; set; } = Console.Out;

        public class Item
        {
            public string Name;
            public object Value;
        }

        private Item Find(string controllerName, string itemName)
        {
            List<Item> items;
            return Controllers.TryGetValue(controllerName ?? "", out items) ? items.FirstOrDefault(x => x.Name == itemName) : null;
        }

        /// <summary>The host changes a value; a missing item is added.</summary>
        public void SetValue(string controllerName, string itemName, object value)
        {
            lock (Controllers)
            {
                var item = Find(controllerName, itemName);
                if (item == null)
                {
                    List<Item> items;
                    if (!Controllers.TryGetValue(controllerName, out items))
                    {
                        Controllers[controllerName] = items = new List<Item>();
                    }
                    items.Add(item = new Item { Name = itemName });
                }
                item.Value = value;
            }
        }

        /// <summary>A CurrencyWrapper, also inside an array, comes back as the decimal it carries, as a VT_CY does.</summary>
        private static object FromCurrency(object value)
        {
            if (value is CurrencyWrapper)
            {
                return ((CurrencyWrapper)value).WrappedObject;
            }
            var array = value as Array;
            if (array == null || array.Rank != 1 || (array.GetType() != typeof(CurrencyWrapper[]) && array.GetType() != typeof(object[])))
            {
                return value;
            }
            var result = Array.CreateInstance(array.GetType() == typeof(object[]) ? typeof(object) : typeof(decimal), array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                result.SetValue(FromCurrency(array.GetValue(i)), i);
            }
            return result;
        }

        public IList<GetValueResult> GetValue(IList<GetValueRequest> request)
        {
            lock (Controllers)
            {
                return request.Select(r =>
                {
                    var item = Find(r.ControllerName, r.ItemName);
                    return item != null ? new GetValueResult(true, item.Value, 0, r) : new GetValueResult(false, null, E_NOT_FOUND, r);
                }).ToList();
            }
        }

        public IList<GetValueResult> GetValue(string appName, IList<GetValueRequest> request)
        {
            return GetValue(request);
        }

        /// <summary>Stores each value; an unknown controller or item fails. The host's own values (controller "") are printed.</summary>
        public IList<PutValueResult> PutValue(IList<PutValueRequest> request)
        {
            lock (Controllers)
            {
                return request.Select(r =>
                {
                    var item = Find(r.ControllerName, r.ItemName);
                    if (string.IsNullOrEmpty(r.ControllerName))
                    {
                        SetValue("", r.ItemName, FromCurrency(r.Value));
                        Output.WriteLine("{0} = {1}", r.ItemName, r.Value);
                    }
                    else if (item == null)
                    {
                        return new PutValueResult(false, E_NOT_FOUND, r);
                    }
                    else
                    {
                        item.Value = FromCurrency(r.Value);
                    }
                    return new PutValueResult(true, 0, r);
                }).ToList();
            }
        }

        public IList<PutValueResult> PutValue(string appName, IList<PutValueRequest> request)
        {
            return PutValue(request);
        }

        public uint CurrentTime()
        {
            return (uint)Environment.TickCount;
        }

        public void WriteLog(ushort logLevel, string msg, int hr = 0)
        {
            Output.WriteLine(hr == 0 ? "[{0}] {1}" : "[{0}] {1} (hr=0x{2:X8})", logLevel < LevelNames.Length ? LevelNames[logLevel] : logLevel.ToString(), msg, hr);
        }

        public object HistoryExecute(string command)
        {
            var recordset = new ADODB.Recordset();
            recordset.Open(command, HistoryConnectionString);
            return recordset;
        }

        public object HistoryExecute(string appName, string command)
        {
            return HistoryExecute(command);
        }

        public string HistoryGetConnectionString(int index)
        {
            return HistoryConnectionString;
        }

        public string HistoryGetConnectionString(string appName, int index)
        {
            return HistoryGetConnectionString(index);
        }

        public bool HistoryIsEnable()
        {
            return HistoryEnabled;
        }

        public bool HistoryIsEnable(string appName)
        {
            return HistoryIsEnable();
        }

        /// <summary>Tables are numbered from 1.</summary>
        public int HistoryGetMaxCount(int index)
        {
            return HistoryMaxCounts[index - 1];
        }

        public int HistoryGetMaxCount(string appName, int index)
        {
            return HistoryGetMaxCount(index);
        }

        public string HistoryGetTableName(int index)
        {
            return HistoryTables[index - 1];
        }

        public string HistoryGetTableName(string appName, int index)
        {
            return HistoryGetTableName(index);
        }

        public string ParseMacro(string src, bool requestDecryptedString)
        {
            return src;
        }

        public IList<string> GetControllerNames()
        {
            lock (Controllers)
            {
                return Controllers.Keys.Where(x => x != "").ToList();
            }
        }

        public IList<string> GetControllerNames(string appName)
        {
            return GetControllerNames();
        }

        public IList<string> GetItemNames(string controllerName)
        {
            lock (Controllers)
            {
                return Controllers[controllerName].Select(x => x.Name).ToList();
            }
        }

        public IList<string> GetItemNames(string appName, string controllerName)
        {
            return GetItemNames(controllerName);
        }

        public object Execute(string controllerName, string command, object args)
        {
            return Execute(null, controllerName, command, args);
        }

        /// <summary>Logs the call and returns its arguments.</summary>
        public object Execute(string appName, string controllerName, string command, object args)
        {
            args = FromCurrency(args);
            WriteLog(LogLevel.Info, string.Format("Execute {0} on \"{1}\" by {2}: {3}", command, controllerName, appName ?? "the plug-in", args is Array ? string.Join(",", ((Array)args).Cast<object>()) : args));
            return args;
        }

        public void ExecuteCommand(string controllerName, string itemName, CommandType type, object args)
        {
            ExecuteCommand(null, controllerName, itemName, type, args);
        }

        public void ExecuteCommand(string appName, string controllerName, string itemName, CommandType type, object args)
        {
            WriteLog(LogLevel.Info, string.Format("Command {0} on {1}\\{2} by {3}", type, controllerName, itemName, appName ?? "the plug-in"));
        }

        public void AddItem(string controllerName, object args)
        {
            lock (Controllers)
            {
                var name = args is object[] ? (string)((object[])args)[0] : (string)args;
                if (Find(controllerName, name) == null)
                {
                    Controllers[controllerName].Add(new Item { Name = name });
                }
            }
        }

        public void AddItem(string appName, string controllerName, object args)
        {
            AddItem(controllerName, args);
        }

        /// <summary>Removes the item at the index (from 0) or with the name.</summary>
        public void RemoveItem(string controllerName, object itemIndex)
        {
            lock (Controllers)
            {
                var items = Controllers[controllerName];
                if (itemIndex is string)
                {
                    items.Remove(items.First(x => x.Name == (string)itemIndex));
                }
                else
                {
                    items.RemoveAt(Convert.ToInt32(itemIndex));
                }
            }
        }

        public void RemoveItem(string appName, string controllerName, object itemIndex)
        {
            RemoveItem(controllerName, itemIndex);
        }

        public bool IsAccessableObject(string appName, string controllerName, string itemName)
        {
            return true;
        }

        /// <summary>Settings are keyed "type/name/key".</summary>
        public string GetCommonSetting(string type, string name, string key)
        {
            string value;
            return CommonSettings.TryGetValue(type + "/" + name + "/" + key, out value) ? value : null;
        }
    }
}
