/*
 * Keeps the settings of the open project in static properties that the rest of the dispatcher sets
 * and reads. Every property is a plain auto-property with no locking, except two temp-folder
 * paths. Those two are computed on each read from ProjectDir, IoTAppTempDir and the IoT edition
 * flag, so they always follow the current values. ProjectDir must be set before either path is
 * read, because Path.Combine and the DirectoryInfo constructor throw on a null path.
 */
using System.Collections.Generic;
using System.IO;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// プロジェクトに依存するグローバルデータのコンテナ
    /// </summary>
    static class GlobalData
    {
        /// <summary>
        /// プロジェクトフォルダ
        /// </summary>
        public static string ProjectDir { get; set; }

        /// <summary>
        /// デフォルトのロケールID。
        /// </summary>
        public static int Lcid { get; set; }

        /// <summary>
        /// デフォルトの書式ロケールID。
        /// </summary>
        public static int FormatLcid { get; set; }

        /// <summary>
        /// トリガアクション格納先のディレクトリ
        /// </summary>
        public static string TriggerActionDir { get; set; }

        /// <summary>
        /// トリガアクションのスレッド数
        /// </summary>
        public static int TriggerActionThreadCount { get; set; }

        /// <summary>
        /// トリガアクションのキューサイズ
        /// </summary>
        public static int TriggerActionQueueSize { get; set; }

        /// <summary>
        /// 再試行アクションのスレッド数
        /// </summary>
        public static int RetryActionThreadCount { get; set; }

        /// <summary>
        /// 再試行アクションのキューサイズ
        /// </summary>
        public static int RetryActionQueueSize { get; set; }

        /// <summary>
        /// プロジェクトのエディションがUltimateか否か。
        /// </summary>
        public static bool IsUltimateEdition { get; set; }

        /// <summary>
        /// プロジェクトのエディションがProfessionalか否か。
        /// </summary>
        public static bool IsProfessionalEdition { get; set; }

        /// <summary>
        /// プロジェクトのエディションがStandardか否か。
        /// </summary>
        public static bool IsStandardEdition { get; set; }

        /// <summary>
        /// プロジェクトのエディションがBasicか否か。
        /// </summary>
        public static bool IsBasicEdition { get; set; }

        /// <summary>
        /// DENSOエディションか否か。
        /// </summary>
        public static bool IsVALDERIAEdition { get; set; }

        /// <summary>
        /// IoTDataServerランタイムでの運用か否か。
        /// </summary>
        public static bool IsIoTDataServerEdition { get; set; }

        /// <summary>
        /// データベース復旧指示スレッド数
        /// </summary>
        public static int AutoDBRecoveryThreadCount { get; set; }

        /// <summary>
        /// 初回トリガ登録が完了している場合true
        /// </summary>
        public static bool IsNotFirstInitDBTrigger { get; set; }

        /// <summary>
        /// 共通の接続文字列設定を格納するマップ
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, CommonConnectionStringInfo> CommonConnectionSetting { get; set; }

        /// <summary>
        /// IoTDataServerランタイムで使用する一時ディレクトリ
        /// </summary>
        public static string IoTAppTempDir { get; set; }

        /// <summary>
        /// PluginTempディレクトリ
        /// 
        /// IoTDataServerランタイムでの運用ではIoTAppTempDir配下のプロジェクト別フォルダ内のPluginTempディレクトリが返される<para></para>
        /// それ以外のアプリケーションでは、プロジェクトフォルダ内のPluginTempディレクトリが返される
        /// </summary>
        public static string PluginTempDir
        {
            // Nothing is cached, so a change to ProjectDir, IoTAppTempDir or
            // IsIoTDataServerEdition shows up on the next read.
            get
            {
                // The IoT layout is used only when the flag is true and IoTAppTempDir is not
                // blank; a null or whitespace temp dir falls back to the project-folder layout.
                if (IsIoTDataServerEdition && !string.IsNullOrWhiteSpace(IoTAppTempDir))
                {
                    // Example: IoTAppTempDir "D:\tmp" and ProjectDir "C:\Projects\Line1" give
                    // D:\tmp\<PLUGIN_DIR>\Line1\<PLUGIN_TEMP_DIR>, so the last folder name of the
                    // project keeps each project's temp area apart.
                    return Path.Combine(IoTAppTempDir, TriggerConstants.PLUGIN_DIR, (new System.IO.DirectoryInfo(ProjectDir)).Name, TriggerConstants.PLUGIN_TEMP_DIR);
                }
                else
                {
                    // Outside the IoT layout the result equals OldPluginTempDir.
                    return Path.Combine(ProjectDir, TriggerConstants.PLUGIN_TEMP_DIR);
                }
            }
        }

        /// <summary>
        /// 旧PluginTempディレクトリ
        /// </summary>
        public static string OldPluginTempDir
        {
            get
            {
                // Always the project-folder location. In IoT mode it differs from PluginTempDir,
                // which lets cleanup see both the old and the current folder.
                return Path.Combine(ProjectDir, TriggerConstants.PLUGIN_TEMP_DIR);
            }
        }
    } 
}
