using CommonHelpers;
using System.IO;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// プラグインに対するPluginTempディレクトリ削除命令の引数
    /// </summary>
    public class PluginTempCleanupParameter
    {
        /// <summary>
        /// true:IoTDataServerアプリ　false:通常プロジェクト
        /// </summary>
        public bool IsIoTDataServer { get; internal set; }
        /// <summary>
        /// 検索対象のPluginTempディレクトリ
        /// </summary>
        public DirectoryInfo PluginTempDir { get; internal set; }
        /// <summary>
        /// 旧PluginTempディレクトリ
        /// </summary>
        public DirectoryInfo OldPluginTempDir { get; internal set; }
    }
}
