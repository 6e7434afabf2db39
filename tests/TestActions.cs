using System.Collections.Concurrent;
using CaoSQLExternalTriggerDispatcher;

namespace Tests
{
    /// <summary>
    /// Trigger actions of the tests: the build copies Tests.dll to TriggerActions/Action.Tests, so
    /// the plug-in loads them as it loads any action DLL. The trigger settings "Throw" and
    /// "AutoRelease" steer them.
    /// </summary>
    /// <summary>An abstract step between the base and the actions, which loading passes over.</summary>
    public abstract class RecordingActionBase : TriggerActionBase
    {
    }

    public class RecordingAction : RecordingActionBase
    {
        public static readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<RecordingAction> Instances = new ConcurrentQueue<RecordingAction>();

        protected internal override string[] AltNames => new[] { "Recording.Alt" };

        private void Record(string step)
        {
            Calls.Enqueue(GetType().Name + "." + step + ":" + TriggerId);
            if (TriggerConfig?["Throw"] == step)
            {
                throw new System.InvalidOperationException(step + " failed");
            }
        }

        protected internal override void PreAction() => Record("PreAction");

        protected internal override void Start()
        {
            Instances.Enqueue(this);
            AutoRelease = TriggerConfig["AutoRelease"] != "0";
            Record("Start");
        }

        protected internal override void Stop() => Record("Stop");

        public void ReleaseNow() => Release();
    }

    public class OtherAction : RecordingAction
    {
    }

    /// <summary>Its Retry waits for Gate, as a retry against a slow target would.</summary>
    public class BlockingRetryAction : TriggerActionBase
    {
        public static readonly System.Threading.ManualResetEventSlim Gate = new System.Threading.ManualResetEventSlim();
        public static int Waiting;

        protected internal override void Start()
        {
        }

        protected internal override bool Retry(System.IO.FileInfo[] fileInfoList)
        {
            System.Threading.Interlocked.Increment(ref Waiting);
            Gate.Wait();
            return false;
        }
    }

    public class TempCleaner : ICleanPluginTemp
    {
        public static int Runs;

        public void CleanPluginTemp(PluginTempCleanupParameter parameter) => Runs++;
    }
}

namespace Tests
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Runs the test's Body as its Start, and opens the protected action API to it.
    /// </summary>
    public class ApiAction : TriggerActionBase
    {
        public static Action<ApiAction> Body;
        public static TemporaryDataTypeEnum Type = TemporaryDataTypeEnum.NONE;

        protected internal override TemporaryDataTypeEnum TemporaryDataType => Type;
        protected internal override string ProjectDataKey => "SampleAction";
        protected internal override void Start() => Body(this);

        public object Temporary { get => TemporaryData; set => TemporaryData = value; }
        public GetValueResult Get(GetValueRequest request) => GetORiNData(request);
        public List<PutValueResult> Put(params PutValueRequest[] requests) => PutORiNData(requests);
        public List<string> Format(object data, string format) => FormatForAll(data, format);
        public string Setting(string type, string name, string key) => GetCommonSetting(type, name, key);
    }
}
