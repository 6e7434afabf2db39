/*
 * Runs the plug-in for one test in a fresh folder. APPDATA points there, and the folder holds the
 * sample project after an optional edit. The constructor loads the project, sends host output to
 * an in-memory log, and initialises the triggers; Dispose terminates them. The dispatcher comes
 * from TriggerDispatcher.GetInstance, so every HostRun uses that same instance. Fire numbers its
 * dispatches from 1 within a run.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using CaoSQLExternalTriggerDispatcher;
using Host;

namespace Tests
{
    /// <summary>
    /// Starts the plug-in as the host stand-in does, on a copy of example/Sample.orin.xml in a
    /// folder of its own, and stops it again on Dispose.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        private readonly StringWriter _log = new StringWriter();
        private uint _sequenceNo;

        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
        public ProjectFile Project { get; }
        public DataAccess Access => Project.DataAccess;
        public TriggerDispatcher Dispatcher => TriggerDispatcher.GetInstance();

        public HostRun(Action<XElement> edit = null, Action<string> beforeStart = null)
        {
            Directory.CreateDirectory(Dir);
            // This sets APPDATA for the whole process, not only this run, to the run's own folder.
            Environment.SetEnvironmentVariable("APPDATA", Dir);
            var project = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.orin.xml"));
            edit?.Invoke(project.Root);
            var path = Path.Combine(Dir, "Sample.orin.xml");
            project.Save(path);
            // beforeStart receives the folder after the project is saved and before it is loaded,
            // so a test can place files there first.
            beforeStart?.Invoke(Dir);
            Project = ProjectFile.Load(path);
            // The writer is synchronized because asynchronous runs write to the log from worker
            // threads.
            Access.Output = TextWriter.Synchronized(_log);
            Dispatcher.InitTrigger(Project.InitInfo);
        }

        public string Log
        {
            get { lock (Access.Output) { return _log.ToString(); } }
        }

        public void Fire(string triggerId)
        {
            // The first Fire of a run uses sequence number 1, the second uses 2, and so on.
            Dispatcher.DispatchTrigger(Project.CreateConfigData(triggerId, ++_sequenceNo));
        }

        public object Value(string controller, string item)
        {
            // This reads the "Value" property of one item and returns only that value.
            return Access.GetValue(new[] { new GetValueRequest(controller, item, "Value") })[0].Value;
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            // The condition is checked every 20 ms until it holds, which returns true, or until
            // the deadline, 15 s by default, passes, which returns false.
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // A condition that reads a list the workers are still filling may throw: try again.
            Func<bool> safe = () => { try { return condition(); } catch (Exception) { return false; } };
            while (!safe())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            // Terminating stops the triggers that are still alive and runs the last action; the
            // DispatchTests above rely on both.
            Dispatcher.TerminateTrigger();
        }
    }
}
