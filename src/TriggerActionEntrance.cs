/*
 * Keeps the static registry of trigger action plugins and the set of running triggers.
 * PreloadAllTriggers scans Action.* folders under the trigger folder, loads each DLL and records
 * every concrete TriggerActionBase subclass by type name and by alternate name. CreateTrigger,
 * Retry and CleanPluginTemp read those records, so they find nothing until preloading has run.
 * CreateTrigger makes a fresh instance, configures it, registers its type's reset and last actions
 * once, adds it to the running list and runs PreAction. StartTrigger, DeleteTrigger, Delete and
 * Reset then control it, with m_lock guarding the shared list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommonHelpers;

namespace CaoSQLExternalTriggerDispatcher
{
    #region old
    internal static class TriggerActionEntrance
    {
        #region Triggerのダウンロード
        /// <summary>
        /// Trigger格納ディレクトリ
        /// </summary>
        private static string TriggerDir
        {
            // Read on every access, so it follows later changes to GlobalData.TriggerActionDir.
            get { return GlobalData.TriggerActionDir; }
        }

        /// <summary>
        /// トリガアセンブリを先読みします
        /// </summary>
        public static void PreloadAllTriggers()
        {
            // Scans the folder configured at the time of the call.
            PreloadAllTriggers(TriggerDir);
        }

        private static void PreloadAllTriggers(string dir)
        {
            try
            {
                // A missing folder throws here; the outer catch logs the error and nothing is
                // loaded.
                var dirInfo = new DirectoryInfo(dir);
                // Only direct subfolders whose names start with "Action." are scanned, and their
                // own subfolders are not.
                var actionList = dirInfo.GetDirectories("Action.*");
                foreach (var actionDir in actionList)
                {
                    var files = actionDir.GetFiles();

                    if (files != null)
                    {
                        // ToUpper makes the match ignore case, so ".dll", ".Dll" and ".DLL" all
                        // count.
                        files = files.Where(x => x.Extension.ToUpper() == ".DLL").ToArray();
                    }

                    if (files != null)
                    {
                        // Each DLL has its own try, so one bad DLL is logged and skipped while the
                        // others still load.
                        Array.ForEach(files, x =>
                        {
                            // DLL毎にセットアップ
                            try
                            {
                                List<TriggerAssemblyInfoModel> assemblyInfoModelList = new List<TriggerAssemblyInfoModel>();
                                var asm = System.Reflection.Assembly.LoadFrom(x.FullName);
                                if(asm != null)
                                {
                                    // A type-load failure here (ReflectionTypeLoadException) drops
                                    // the whole DLL through the inner catch.
                                    var typeList = asm.GetTypes();
                                    // IsSubclassOf leaves out TriggerActionBase itself, and
                                    // abstract types are left out because they cannot be created.
                                    var query = typeList.Where(y => y.IsSubclassOf(typeof(TriggerActionBase)) && !y.IsAbstract).ToList(); // TriggerActionBaseから派生しているか否か
                                    assemblyInfoModelList.AddRange(query.Select(z =>
                                    {
                                        // A throwaway instance is made only to read AltNames. The
                                        // type needs a public parameterless constructor, or the
                                        // DLL's remaining types are skipped by the catch.
                                        TriggerActionBase action = (TriggerActionBase)asm.CreateInstance(z.FullName);
                                        // Makes the path relative to the trigger folder. Example:
                                        // TriggerDir "C:\T" and file "C:\T\Action.A\a.dll" give
                                        // "Action.A\a.dll".
                                        var filename = x.FullName.Substring((TriggerDir + "\\").Length);
                                        return new TriggerAssemblyInfoModel(filename, z.FullName, asm, action.AltNames);
                                    }).Where(a => a != null).ToList());

                                    assemblyInfoModelList.ForEach(z =>
                                    {
                                        // The first registration wins: a type name seen again in a
                                        // later DLL is ignored, and TryAdd would not overwrite it
                                        // either way.
                                        if (!m_triggerAssemblyDict.ContainsKey(z.FullName))
                                        {
                                            m_triggerAssemblyDict.TryAdd(z.FullName, z);
                                        }
                                        // Alternate names are kept in a separate dictionary under
                                        // the same first-wins rule.
                                        if (!CommonUtils.IsListNullOrEmpty(z.AltNames))
                                        {
                                            Array.ForEach(z.AltNames, a =>
                                            {
                                                if (!m_triggerAssemblyAltDict.ContainsKey(a))
                                                {
                                                    m_triggerAssemblyAltDict.TryAdd(a, z);
                                                }
                                            });
                                        }
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // 特に何もしない
                                Utility.DebugLog(ex);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // 特に何もしない
                Utility.DebugLog(ex);
            }
        }
        #region PluginTempディレクトリ削除
        /// <summary>
        /// 任意のプラグインに対して、PluginTempクリーンアップ命令を送る
        /// </summary>
        internal static void CleanPluginTemp()
        {
            // Goes through the registered trigger entries; an assembly that gave several trigger
            // types is scanned once for each of them.
            foreach (TriggerAssemblyInfoModel model in m_triggerAssemblyDict.Values)
            {
                Type[] types = model.Assembly.GetTypes();
                // GetInterfaces includes interfaces inherited from base classes, so subclasses of
                // a cleaner are found too.
                var query = types.Where(y => y.GetInterfaces().Contains(typeof(ICleanPluginTemp))).ToList(); // ICleanPluginTempを継承しているか否か
                foreach(var item in query)
                {
                    try
                    {
                        // A new instance is made for the cleanup, separate from any running
                        // trigger. Types that cannot be created throw and are logged.
                        ICleanPluginTemp cleanTrigger = (ICleanPluginTemp)model.Assembly.CreateInstance(item.FullName);
                        // Both folders are worked out from GlobalData now, so ProjectDir must
                        // already be set.
                        cleanTrigger.CleanPluginTemp(new PluginTempCleanupParameter()
                        {
                            IsIoTDataServer = GlobalData.IsIoTDataServerEdition,
                            OldPluginTempDir = new DirectoryInfo(GlobalData.OldPluginTempDir),
                            PluginTempDir = new DirectoryInfo(GlobalData.PluginTempDir)
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged, and the remaining cleaners still run.
                        Utility.ErrorLog(ex);
                    }
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// トリガアクションを作成し、登録します。
        /// </summary>
        /// <param name="pluginData"></param>
        internal static TriggerActionBase CreateTrigger(PluginConfigData pluginData)
        {
            // The plugin data becomes the config tree that is later handed to the trigger.
            var config = DataConverter.Convert(pluginData);
            // The name lookup tries the action name from the config, then the plugin's full name,
            // then alternate names.
            var trigger = GetTriggerInstance(TriggerDir, pluginData.FileName, pluginData.FullName, config[TriggerConstants.CONFIG_TRIGGER_ACTION_FULL_NAME]);
            // No match returns null, and nothing is registered.
            if (trigger != null)
            {
                trigger = SetupTrigger(trigger, pluginData, config);
                // Keyed by type name, so only the first instance of each type registers reset and
                // last actions, until Delete clears them.
                if (false == m_lastActionDict.ContainsKey(trigger.GetType().FullName))
                {
                    Utility.DebugLog("Register last and reset action of " + trigger.GetType().FullName + ".");
                    m_lastActionDict.TryAdd(trigger.GetType().FullName, new RegisteredActions(trigger.ResetAction, trigger.LastAction));
                }
                // The trigger is added before PreAction, so that TriggerPreAction can delete it
                // from the list if PreAction fails.
                AddTrigger(trigger);
                // An exception from PreAction reaches the caller after the trigger has been
                // removed.
                trigger = TriggerPreAction(trigger);
                return trigger;
            }
            else
            {
                return null;
            }
        }

        private static TriggerActionBase SetupTrigger(TriggerActionBase trigger, PluginConfigData pluginData, TreeCollection<string> triggerConfig)
        {
            if (trigger != null)
            {
                // The controller name and ID are written into the config before the config is
                // given to the trigger.
                triggerConfig[TriggerConstants._CONFIG_CONTROLLER] = pluginData.ControllerName;
                triggerConfig[TriggerConstants._CONFIG_ID] = pluginData.TriggerID;

                // Async only when the config value equals the true string exactly (ordinal,
                // case-sensitive); a missing value means synchronous.
                trigger.AsyncRunning = (string.Equals(triggerConfig[TriggerConstants.CONFIG_ASYNC], TriggerConstants.NUM_STR_TRUE));
                trigger.FileName = pluginData.FileName;
                // The config's action name wins when it is set; otherwise the plugin's full name
                // is used.
                trigger.FullName = !string.IsNullOrWhiteSpace(triggerConfig[TriggerConstants.CONFIG_TRIGGER_ACTION_FULL_NAME]) ? triggerConfig[TriggerConstants.CONFIG_TRIGGER_ACTION_FULL_NAME] : pluginData.FullName;
                trigger.TriggerId = pluginData.TriggerID;
                trigger.TriggerConfig = triggerConfig;
                trigger.ControllerName = pluginData.ControllerName;
                trigger.ActionDescription = pluginData.Description;
                // The temp folder is fixed at setup from the current GlobalData values.
                trigger.TempDir = GlobalData.PluginTempDir;

                // Temporary data is read only for types that use it, keyed by the trigger ID
                // written above.
                if (trigger.TemporaryDataType != TriggerActionBase.TemporaryDataTypeEnum.NONE)
                {
                    trigger.TemporaryDataId = triggerConfig[TriggerConstants._CONFIG_ID];
                    trigger.ReadTemoraryData();
                }

                // プロジェクトファイルのTriggerからの参照を持つ
                if (!string.IsNullOrWhiteSpace(trigger.ProjectDataKey))
                {
                    // DataOnProjectFile.PluginData must be set before any trigger with a project
                    // data key is created.
                    trigger.ProjectData = DataOnProjectFile.PluginData.GetFirst(trigger.ProjectDataKey);
                }

                // After this, ProjectData is never null, and an empty tree stands in when nothing
                // matched.
                if (trigger.ProjectData == null)
                {
                    trigger.ProjectData = new TreeCollection<string>();
                }
            }
            return trigger;
        }

        /// <summary>
        /// トリガのインスタンスを取得します。
        /// </summary>
        /// <param name="dirName"></param>
        /// <param name="fileName"></param>
        /// <param name="fullName"></param>
        /// <param name="triggerActionName"></param>
        /// <returns></returns>
        private static TriggerActionBase GetTriggerInstance(string dirName, string fileName, string fullName, string triggerActionName)
        {
            TriggerActionBase trigger = null;
            TriggerAssemblyInfoModel assemblyInfoModel = null;
            bool isFound = false;

            // The lookups run under the same lock as the running-list changes.
            lock (m_lock)
            {
                if (!CommonUtils.IsNullOrWhiteSpace(triggerActionName))
                {
                    // Example: with "A.B" unregistered and fullName "X.Y" registered as an
                    // alternate name of "A.C", the third lookup returns A.C's entry.
                    isFound = m_triggerAssemblyDict.TryGetValue(triggerActionName, out assemblyInfoModel);
                }
                if (isFound == false)
                {
                    // なければフォールバック
                    isFound = m_triggerAssemblyDict.TryGetValue(fullName, out assemblyInfoModel);
                }
                if (isFound == false)
                {   // 代用名での登録がないか調べる
                    // なければさらにフォールバック
                    isFound = m_triggerAssemblyAltDict.TryGetValue(fullName, out assemblyInfoModel);
                }
            }

            if (isFound == true && trigger == null)
            {
                // Every call gives a new instance, so triggers never share state through the
                // registry.
                trigger = assemblyInfoModel.CreateInstance();
            }

            if (trigger != null)
            {
                // Marked as running before the caller configures it.
                trigger.Running = true;
            }

            return trigger;
        }

        /// <summary>
        /// 事前アクションを実行します。失敗した場合はトリガを削除して例外を再送出します
        /// </summary>
        /// <param name="trigger"></param>
        /// <returns></returns>
        private static TriggerActionBase TriggerPreAction(TriggerActionBase trigger)
        {
            if (trigger != null)
            {
                try
                {
                    trigger.PreAction();
                }
                catch
                {
                    // Stops and unlists the trigger, then "throw;" rethrows the original exception
                    // with its stack.
                    DeleteTrigger(trigger);
                    throw;
                }
            }
            return trigger;
        }

        /// <summary>
        /// トリガを開始します。
        /// </summary>
        /// <param name="trigger"></param>
        internal static bool StartTrigger(TriggerActionBase trigger)
        {
            try
            {
                trigger.Start();
                // Auto-release triggers are stopped and unlisted as soon as Start returns.
                if (trigger.AutoRelease)
                {
                    DeleteTrigger(trigger);
                }
            }
            catch
            {
                // On failure the trigger is cleaned up first, and the exception is then passed on.
                DeleteTrigger(trigger);
                throw;
            }
            // True is returned only when Start completed without throwing.
            return true;
        }

        /// <summary>
        /// 再試行を実行する
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fullName"></param>
        /// <param name="fileInfos"></param>
        /// <param name="threadNumber"></param>
        /// <returns></returns>
        internal static bool Retry(string fileName, string fullName, FileInfo[] fileInfos, int threadNumber)
        {
            // fullName is used for both the action name and the full name, so the lookup goes by
            // type name and then by alternate name.
            var trigger = GetTriggerInstance(TriggerDir, fileName, fullName, fullName);

            if (trigger != null)
            {
                // The retry instance is never added to the running list, so DeleteAllTriggers does
                // not stop it.
                try
                {
                    trigger.Retrying = true;
                    trigger.ThreadNumber = threadNumber;
                    return trigger.Retry(fileInfos);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged through the trigger with the retry code and turned
                    // into false.
                    trigger.ErrorLog((uint)TriggerErrorCode.RETRY, ex);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #region private methods
        /// <summary>
        /// トリガを登録します。
        /// </summary>
        /// <param name="trigger"></param>
        private static void AddTrigger(TriggerActionBase trigger)
        {
            // List<T> is not thread-safe, so every change takes m_lock.
            lock (m_lock)
            {
                m_triggerActionList.Add(trigger);
            }
        }

        /// <summary>
        /// 全トリガを削除します。
        /// </summary>
        private static void DeleteAllTriggers()
        {
            // Copies the list under the lock and stops the triggers outside it, so Stop never runs
            // while the lock is held.
            var actions = default(List<TriggerActionBase>);
            do
            {
                lock (m_lock)
                {
                    actions = new List<TriggerActionBase>(m_triggerActionList);
                }

                // The loop ends only once a snapshot is empty, so triggers added during a round
                // are stopped in the next round.
                if (actions.Count == 0)
                {
                    break;
                }

                // 稼働中のトリガアクションを停止
                actions.ForEach(x =>
                {
                    try
                    {
                        // A failing Stop is logged, and the trigger is still removed below. Unlike
                        // DeleteTrigger, no temporary data is written here.
                        x.Stop();
                    }
                    catch (Exception ex)
                    {
                        Utility.ErrorLog((uint)TriggerErrorCode.DELETE, ex);
                    }
                });

                lock (m_lock)
                {
                    foreach (var action in actions)
                    {
                        m_triggerActionList.Remove(action);
                    }
                }
            }
            while (actions.Count > 0);
        }

        /// <summary>
        /// 指定されたトリガを削除します
        /// </summary>
        /// <param name="trigger"></param>
        public static void DeleteTrigger(TriggerActionBase trigger)
        {
            // If Stop throws, WriteTemporaryData is skipped, but the trigger is still removed from
            // the list.
            try
            {
                trigger.Stop();
                trigger.WriteTemporaryData();
            }
            catch (Exception ex)
            {
                Utility.ErrorLog((uint)TriggerErrorCode.DELETE, ex);
            }

            // Safe to call for a trigger that is not listed or has already been removed.
            lock (m_lock)
            {
                if (m_triggerActionList.Contains(trigger))
                {
                    m_triggerActionList.Remove(trigger);
                }
            }
        }
        #endregion
        #region Dispatcherからの直呼び
        /// <summary>
        /// 全トリガを停止し、登録済みの最終アクションを呼び出します
        /// </summary>
        public static void Delete()
        {
            // All triggers are stopped before any last action runs.
            DeleteAllTriggers();
            // Last actions run in parallel, one per registered type; a failure is logged and does
            // not stop the others.
            Parallel.ForEach(m_lastActionDict.Values, actions =>
            {
                try
                {
                    actions.LastAction();
                }
                catch (Exception ex)
                {
                    Utility.ErrorLog((uint)TriggerErrorCode.LAST, ex);
                }
            });
            // Clearing lets the next CreateTrigger for each type register its actions again.
            m_lastActionDict.Clear();
        }

        /// <summary>
        /// 登録済みのリセットアクションを呼び出します。
        /// </summary>
        /// <param name="triggerId"></param>
        public static void Reset(string triggerId)
        {
            // Every registered type's reset action gets the trigger ID, in parallel, with failures
            // logged one by one.
            Parallel.ForEach(m_lastActionDict.Values, actions =>
            {
                try
                {

                    actions.ResetAction(triggerId);
                }
                catch (Exception ex)
                {
                    Utility.ErrorLog((uint)TriggerErrorCode.RESET, ex);
                }
            });
            // Runs after all reset actions have finished, because Parallel.ForEach blocks until
            // they complete.
            TriggerActionBase.RemoveBag(triggerId);
        }
        #endregion

        #region private members

        /// <summary>
        /// Guards m_triggerActionList and the lookup section in GetTriggerInstance.
        /// </summary>
        private static object m_lock = new object();

        /// <summary>
        /// The triggers created and not yet deleted; one instance may be here while another of the
        /// same type is retried.
        /// </summary>
        private static List<TriggerActionBase> m_triggerActionList = new List<TriggerActionBase>();

        /// <summary>
        /// Action.*ディレクトリ直下のDLLから取得したトリガアセンブリ情報
        /// </summary>
        private static ConcurrentDictionary<string, TriggerAssemblyInfoModel> m_triggerAssemblyDict = new ConcurrentDictionary<string, TriggerAssemblyInfoModel>();   
        /// <summary>
        /// 代用名で登録したトリガアセンブリ情報
        /// </summary>
        private static ConcurrentDictionary<string, TriggerAssemblyInfoModel> m_triggerAssemblyAltDict = new ConcurrentDictionary<string, TriggerAssemblyInfoModel>();
        /// <summary>
        /// Dispatcher停止時に仕事をさせるため、最終アクションとリセットアクションを登録
        /// </summary>
        private static ConcurrentDictionary<string, RegisteredActions> m_lastActionDict = new ConcurrentDictionary<string, RegisteredActions>();
        /// <summary>
        /// The pair of actions saved for one trigger type, used by Delete and Reset.
        /// </summary>
        private class RegisteredActions
        {
            public System.Action<string> ResetAction;
            public System.Action LastAction;
            public RegisteredActions(System.Action<string> resetAction, System.Action lastAction)
            {
                ResetAction = resetAction;
                LastAction = lastAction;
            }
        }
        #endregion
    }
    #endregion

}
