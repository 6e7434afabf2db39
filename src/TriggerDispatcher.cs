/*
 * Provides a single shared instance the host drives. InitTrigger sets up GlobalData and Utility
 * state, preloads triggers, starts the async, retry and timer workers, and then the local socket
 * server. TerminateTrigger stops the server and workers and releases the CCaoEngine. Between those
 * calls, DispatchTrigger runs each trigger inline or hands it to AsyncThread, and InitDBTrigger
 * restarts the DB recovery workers. The Send methods forward events to connected socket clients
 * while the server is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ORiN2;
using ORiN2.ManagedCAO;
using CaoSQLExternalTriggerDispatcher.LocalSocket;
using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;
using Microsoft.Win32;

namespace CaoSQLExternalTriggerDispatcher
{
    public class TriggerDispatcher
    {
        /// <summary>
        /// Created by the static initializer; with the constructor private, GetInstance is the only
        /// way to reach it.
        /// </summary>
        private static TriggerDispatcher _instance = new TriggerDispatcher();
        private LocalSocketServer _server = null;

        private TriggerDispatcher()
        {
        }

        public static TriggerDispatcher GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Fills the static state that DispatchTrigger and the workers use, so it runs before them.
        /// Thread and queue sizes and the data interface are set before any worker starts, and
        /// TriggerActionDir is resolved before PreloadAllTriggers.
        /// </summary>
        public void InitTrigger(PluginInitInfo initInfo)
        {
            TriggerActionBase.CaoEngine = new ORiN2.ManagedCAO.CCaoEngine();
            Utility.DataAccessInterface = initInfo.DataAccess;
            GlobalData.Lcid = initInfo.Lcid;
            GlobalData.FormatLcid = initInfo.Lcid;
            
            // スレッド数設定
            GlobalData.TriggerActionThreadCount = 3;

            // キュー設定
            GlobalData.TriggerActionQueueSize = 50000;

            // リトライスレッド数設定
            GlobalData.RetryActionThreadCount = 3;

            // リトライキュー設定
            GlobalData.RetryActionQueueSize = 50000;

            // 共通DB設定集をセット
            GlobalData.CommonConnectionSetting = initInfo.CommonConnectionStringMap;

            Utility.InitCurrentThreadCulture();

            DataOnProjectFile.PluginData = DataConverter.Convert(initInfo.DataMap);

            // A string Path value here sets the trigger-action folder. If the folder is still
            // empty afterwards, it falls back to TriggerActions under the application's base
            // directory.
            using (var key = Registry.ClassesRoot.OpenSubKey(@"Software\CaoSQL\ExternalTriggerAction")) {
                if (key != null) {
                    var value = key.GetValue("Path");
                    var str = value as string;
                    if (str != null) {
                        GlobalData.TriggerActionDir = str;
                    }
                }
            }
            if (string.IsNullOrEmpty(GlobalData.TriggerActionDir)) {
                GlobalData.TriggerActionDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TriggerActions");
            }
            TriggerActionEntrance.PreloadAllTriggers();
            GlobalData.ProjectDir = Utility.GetDirName(initInfo.ConfigFilePath);
            // A failure here is logged and initialisation carries on without setting the edition
            // flag or IoTAppTempDir here.
            try {
                var lm = new Lm();
                int editionInfo = lm.LM_GetEnvironmentValue();
                GlobalData.IsIoTDataServerEdition = editionInfo == 100;
                GlobalData.IoTAppTempDir = Environment.GetEnvironmentVariable("IOTAPPTEMP");
            }
            catch (Exception e) {
                initInfo.DataAccess.WriteLog(LogLevel.Error, e.Message, System.Runtime.InteropServices.Marshal.GetHRForException(e));
            }
            TriggerActionEntrance.CleanPluginTemp();

            // プラグインtemp移行
            if (GlobalData.IsIoTDataServerEdition && Directory.Exists(GlobalData.OldPluginTempDir) && !string.Equals(GlobalData.PluginTempDir, GlobalData.OldPluginTempDir, StringComparison.InvariantCultureIgnoreCase)) {
                try {
                    CommonHelpers.CommonUtils.MoveDirectory(GlobalData.OldPluginTempDir, GlobalData.PluginTempDir);
                }
                catch (Exception e) {
                    initInfo.DataAccess.WriteLog(LogLevel.Error, e.Message, System.Runtime.InteropServices.Marshal.GetHRForException(e));
                }
            }

            RetryBackupFileUtils.UnlockAll();
            RetryTimer.Setup();
            AsyncThread.Start();
            RetryThread.Start();
            RetryTimer.Start();
            // The server starts last. If it fails, a warning is logged and _server is left null,
            // so the Send methods then do nothing while the workers keep running.
            try {
                _server = new LocalSocketServer(initInfo.DataAccess, initInfo.ConfigFilePath);
                _server.Start();
            }
            catch (Exception e) {
                try {
                    // _server is still null if the constructor threw; the empty catch covers that
                    // as well as a failing Stop.
                    _server.Stop();
                }
                catch { }
                _server = null;
                initInfo.DataAccess.WriteLog(LogLevel.Warning, e.Message, System.Runtime.InteropServices.Marshal.GetHRForException(e));
            }

        }

        /// <summary>
        /// Stops the socket server before the workers. The CCaoEngine is disposed last and nulled,
        /// so a second call doesn't dispose it again.
        /// </summary>
        public void TerminateTrigger()
        {
            if (_server != null) {
                try {
                    _server.Stop();
                }
                catch { }
                _server = null;
            }
            Utility.InitCurrentThreadCulture();
            RetryTimer.Stop();
            AsyncThread.Stop();
            RetryThread.Stop();
            RetryBackupFileUtils.CancelUnlockAll();
            AutoDBRecoveryTimer.Stop();
            AutoDBRecoveryThread.Stop();
            TriggerActionEntrance.Delete();
            if (TriggerActionBase.CaoEngine != null) {
                TriggerActionBase.CaoEngine.Dispose();
                TriggerActionBase.CaoEngine = null;
            }
        }

        /// <summary>
        /// Always returns 0, and a null trigger from CreateTrigger is skipped. Async triggers are
        /// queued with their execute sequence number; others run on the caller's thread.
        /// </summary>
        public int DispatchTrigger(PluginConfigData param)
        {
            Utility.InitCurrentThreadCulture();
            var trigger = TriggerActionEntrance.CreateTrigger(param);
            // ここでスレッド投げる
            if (trigger != null) {
                if (trigger.AsyncRunning) {
                    AsyncThread.Add(trigger, param.ExecuteSequenceNo);
                }
                else {
                    TriggerActionEntrance.StartTrigger(trigger);
                }
            }
            return 0;
        }

        public void StartMeasureAsyncTrigger()
        {
            AsyncThread.ClearPerformanceLogDict();
            AsyncThread.PerformanceCheckFlag = true;
        }

        public IList<AsyncTriggerPerformanceInfo> GetAsyncPerformanceList(string triggerId)
        {
           return AsyncThread.GetPerformanceLogList(triggerId);
        }

        /// <summary>
        /// Can be called repeatedly: once a call has got past the enabled check, each later call
        /// stops the running recovery workers first. Null info or a null config list leaves them
        /// stopped. Disabled auto-recovery returns before the flag is set, which matters only when
        /// no earlier call set it.
        /// </summary>
        public void InitDBTrigger(DBInfo info)
        {
            Utility.DebugLog("InitDBTrigger started.");

            // ワーカースレッドを停止
            if (GlobalData.IsNotFirstInitDBTrigger) {
                Utility.DebugLog("IsNotFirstInitDBTrigger={0}", GlobalData.IsNotFirstInitDBTrigger);
                AutoDBRecoveryTimer.Stop();
                AutoDBRecoveryThread.Stop();
            }

            // 受け取ったパラメータが正しい場合、ワーカースレッドを起動
            if (info != null && info.DBConfigList != null) {
                Utility.DataAccessInterface.WriteLog(LogLevel.Debug, string.Format("InitDBTrigger : IsAutoRecoveryEnabled={0}, AutoRecoveryInterval={1}", info.IsAutoRecoveryEnabled, info.AutoRecoveryInterval), 0);
                if (!info.IsAutoRecoveryEnabled) {
                    // 自動復旧をしない場合はスレッドを起動しない
                    return;
                }

                // The thread count is set before the workers are initialised and started.
                GlobalData.AutoDBRecoveryThreadCount = 3; // スレッド数
                AutoDBRecoveryTimer.Init(info.AutoRecoveryInterval);
                AutoDBRecoveryThread.Init(info.DBConfigList.ToList(), info.InsertInterval);
                AutoDBRecoveryThread.Start();
                AutoDBRecoveryTimer.Start();
            }

            GlobalData.IsNotFirstInitDBTrigger = true;
        }

        public void SendMessage(CaoSQLMessageEventModel msg)
        {
            // Events are dropped while no server runs, for instance before InitTrigger, after
            // TerminateTrigger, or after the server failed to start.
            if (_server != null) {
                _server.OnEvent(msg);
            }
        }

        public void SendChangeItem(string controllerName, string itemName)
        {
            if (_server != null) {
                _server.OnEvent(new ChangeItemEventModel(controllerName, itemName));
            }
        }

        public void SendChangeState(string controllerName, int state)
        {
            if (_server != null) {
                _server.OnEvent(new ChangeStateEventModel(controllerName, state));
            }
        }

        /// <param name="triggerId">TriggerID</param>
        public void ResetTrigger(string triggerId)
        {
            Utility.DebugLog("ResetTrigger : {0}",triggerId);
            TriggerActionEntrance.Reset(triggerId);
        }
    }
}
