/*
 * Holds one shared tree of plugin data that trigger actions read from.
 */
using CommonHelpers;

namespace CaoSQLExternalTriggerDispatcher
{
    static class DataOnProjectFile
    {
        /// <summary>
        /// トリガアクション側から参照できる態にしておく。
        /// </summary>
        public static TreeCollection<string> PluginData { get; set; }
    }
}
