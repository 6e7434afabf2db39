namespace CaoSQLExternalTriggerDispatcher
{
    using System.Collections.Generic;

    /// <summary>
    /// IDataAccess
    /// </summary>
    public interface IDataAccess
    {
        #region Variable Get/Put

        /// <summary>
        /// Get value from controller(s).
        /// </summary>
        IList<GetValueResult> GetValue(IList<GetValueRequest> request);
        /// <summary>
        /// Get value from controller(s).
        /// </summary>
        IList<GetValueResult> GetValue(string appName, IList<GetValueRequest> request);

        /// <summary>
        /// Put value to controller(s)
        /// </summary>
        IList<PutValueResult> PutValue(IList<PutValueRequest> request);
        /// <summary>
        /// Put value to controller(s)
        /// </summary>
        IList<PutValueResult> PutValue(string appName, IList<PutValueRequest> request);

        #endregion

        #region inherit from BasicFunction

        /// <summary>
        /// Get CaoSQL current time (milliseconds)
        /// </summary>
        /// <returns></returns>
        uint CurrentTime();
        /// <summary>
        /// Write Log
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="msg"></param>
        /// <param name="hr"></param>
        void WriteLog(ushort logLevel, string msg, int hr = 0);

        /// <summary>
        /// Execute sql command and return data table
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        object HistoryExecute(string command);
        /// <summary>
        /// Execute sql command and return data table
        /// </summary>
        object HistoryExecute(string appName, string command);

        /// <summary>
        /// Get connection string to history database.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        string HistoryGetConnectionString(int index);
        /// <summary>
        /// Get connection string to history database.
        /// </summary>
        string HistoryGetConnectionString(string appName, int index);

        /// <summary>
        /// Check that history database is enable.
        /// </summary>
        bool HistoryIsEnable();
        /// <summary>
        /// Check that history database is enable.
        /// </summary>
        bool HistoryIsEnable(string appName);

        /// <summary>
        /// Get maximum count of history table
        /// </summary>
        int HistoryGetMaxCount(int index);
        /// <summary>
        /// Get maximum count of history table
        /// </summary>
        int HistoryGetMaxCount(string appName, int index);

        /// <summary>
        /// Get history table name.
        /// </summary>
        string HistoryGetTableName(int index);
        /// <summary>
        /// Get history table name.
        /// </summary>
        string HistoryGetTableName(string appName, int index);

        /// <summary>
        /// Parse formula and macro
        /// </summary>
        string ParseMacro(string src, bool requestDecryptedString);

        /// <summary>
        /// Get list of controllere names
        /// </summary>
        IList<string> GetControllerNames();
        /// <summary>
        /// Get list of controllere names
        /// </summary>
        IList<string> GetControllerNames(string appName);

        /// <summary>
        /// Get list of item names
        /// </summary>
        IList<string> GetItemNames(string controllerName);
        /// <summary>
        /// Get list of item names
        /// </summary>
        IList<string> GetItemNames(string appName, string controllerName);

        /// <summary>
        /// Execute command
        /// </summary>
        object Execute(string controllerName, string command, object args);
        /// <summary>
        /// Execute command
        /// </summary>
        object Execute(string appName, string controllerName, string command, object args);

        /// <summary>
        /// Execute command
        /// </summary>
        void ExecuteCommand(string controllerName, string itemName, CommandType type, object args);
        /// <summary>
        /// Execute command
        /// </summary>
        void ExecuteCommand(string appName, string controllerName, string itemName, CommandType type, object args);

        /// <summary>
        /// Add new controller item.
        /// </summary>
        void AddItem(string controllerName, object args);
        /// <summary>
        /// Add new controller item.
        /// </summary>
        void AddItem(string appName, string controllerName, object args);

        /// <summary>
        /// Remove controller item.
        /// </summary>
        void RemoveItem(string controllerName, object itemIndex);
        /// <summary>
        /// Remove controller item.
        /// </summary>
        void RemoveItem(string appName, string controllerName, object itemIndex);

        /// <summary>
        /// check that aplication object is accesable from CaoSQL Controller.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="controllerName"></param>
        /// <param name="itemName"></param>
        /// <returns></returns>
        bool IsAccessableObject(string appName, string controllerName, string itemName);

        #endregion

        #region inherit from ConfigFunction

        /// <summary>
        /// Get common setting value from ~\APplication\Common.ini.
        /// </summary>
        /// <param name="type">section in Common.ini</param>
        /// <param name="name">entry name in subsection</param>
        /// <param name="key">value specify keyword of entry</param>
        /// <returns></returns>
        string GetCommonSetting(string type, string name, string key);

        #endregion
    }
}
