/*
 * Runs a TCP server on loopback that answers request models from local clients and pushes event
 * models to them. Start binds the listener and starts a listen thread. For each accepted client,
 * that thread creates a ServerSideExecutor on its own thread, which reads requests, executes them
 * and writes the responses. On the same stream, an EventSender thread writes queued events and
 * keep-alives, and both writers lock the stream. The server shares two lists with its executors:
 * those still running, and those added through AddEvent(), to which OnEvent fans out messages.
 * Stop closes the listener, joins the listen thread, stops every executor and waits for their
 * threads.
 */
using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket
{
    class LocalSocketServer
    {
        /// <summary>
        /// Used when the registry value is missing or can't be converted; see GetServerPort.
        /// </summary>
        public static readonly int DEFAULT_SERVER_PORT = 5191; //Registry Entry : LocalServerPort
        /// <summary>
        /// Milliseconds EventSender waits for an event or a stop signal before writing a
        /// KeepAliveModel, so an idle connection still carries traffic every 5000 ms.
        /// </summary>
        public static readonly int KEEP_ALIVE_INTERVAL = 5000;
        private const string SERVER_PORT_VALUE_NAME = "LocalServerPort"; //Registry Entry
        private Thread _listenThread = null;
        /// <summary>
        /// Read by the listen thread without a lock. Volatile makes the false written by Stop
        /// visible there, so the accept failure Stop causes isn't logged as a warning.
        /// </summary>
        private volatile bool _running = false;
        private TcpListener _listener = null;
        private IDataAccess _access;
        private string _projectName;

        private const string KEY_CAO_SQL = @"Software\CaoSQL";

        /// <summary>
        /// Reads LocalServerPort under HKEY_CLASSES_ROOT\Software\CaoSQL. If the key is absent,
        /// OpenSubKey gives null and the GetValue call throws; the empty catch swallows that, as it
        /// does a value Convert.ToInt32 rejects, so both cases yield 5191. An absent value inside
        /// an existing key also yields 5191, through GetValue's default argument.
        /// </summary>
        internal static int GetServerPort()
        {
            int ret = DEFAULT_SERVER_PORT;
            using (var key = Registry.ClassesRoot.OpenSubKey(KEY_CAO_SQL, false)) {
                try {
                    ret = Convert.ToInt32(key.GetValue(SERVER_PORT_VALUE_NAME, DEFAULT_SERVER_PORT));
                }
                catch { }
            }
            return ret;
        }

        private const string CONFIG_FILE_EXT = ".orin.xml";

        /// <summary>
        /// Serves one accepted client. Run owns the request/response loop on ProcThread and the
        /// EventSender for the same stream, and it removes the executor from both server lists when
        /// it ends.
        /// </summary>
        internal class ServerSideExecutor
        {
            private TcpClient _client;
            private IDataAccess _access;
            internal LocalSocketServer _server;
            private EventSender _evSender = null;
            /// <summary>
            /// Set by ListenProc before the thread starts; the server's Stop joins it.
            /// </summary>
            internal Thread ProcThread { get; set; }
            /// <summary>
            /// Guards _evSender across Run creating it, AddEvent queuing to it and Stop disposing
            /// it.
            /// </summary>
            private object _evSenderSyncRoot = new object();

            public ServerSideExecutor(TcpClient client, IDataAccess access, LocalSocketServer server)
            {
                _client = client;
                _access = access;
                _server = server;
                // Passed to IsAccessableObject in AddEvent to filter which controller items this
                // client receives events for. The property is settable, so this is only its
                // initial value.
                ApplicationName = "IoTDS";
            }

            /// <summary>
            /// Does nothing before Run has created the EventSender or after Stop has cleared it. A
            /// message implementing IEventSource is forwarded only when _access reports its
            /// controller and item accessible under ApplicationName; any other message is always
            /// forwarded.
            /// </summary>
            public void AddEvent(BaseModel msg)
            {
                lock (_evSenderSyncRoot) {
                    if (_evSender != null) {
                        var src = msg as IEventSource;
                        if (src != null && !_access.IsAccessableObject(ApplicationName, src.ControllerName, src.ItemName)) {
                            return;
                        }
                        else {
                            _evSender.AddEvent(msg);
                        }
                    }
                }
            }

            /// <summary>
            /// Can be reached both from the server's Stop and from Run's finally. Each field is
            /// nulled after use, so a later call skips what is already done.
            /// </summary>
            public void Stop()
            {
                if (_client != null) {
                    try {
                        // Closing the client also ends a blocking ReceiveModel in Run. Run then
                        // leaves its loop through one of the exception paths. It comes before the
                        // join below, so a sender blocked in a write to a client that stopped
                        // reading fails and ends too.
                        _client.Close();
                    }
                    catch (Exception e) {
                        _access.WriteLog(LogLevel.Error, e.Message, System.Runtime.InteropServices.Marshal.GetHRForException(e));
                    }
                    _client = null;
                }
                lock (_evSenderSyncRoot) {
                    if (_evSender != null) {
                        try {
                            // Dispose joins the sender thread while _evSenderSyncRoot is held.
                            // AddEvent callers block until the sender thread exits, so nothing can
                            // be queued to a sender that is going away.
                            _evSender.Dispose();
                        }
                        catch (Exception e) {
                            _access.WriteLog(LogLevel.Error, e.Message, System.Runtime.InteropServices.Marshal.GetHRForException(e));
                        }
                        _evSender = null;
                    }
                }
            }

            /// <summary>
            /// The client's port, used only to tag log lines; it stays 0 if the remote endpoint
            /// can't be read.
            /// </summary>
            internal int RemotePort { get; private set; }

            /// <summary>
            /// Reads one request, builds a response and sends it, repeating until the connection
            /// closes or an error escapes. A request that fails to execute becomes an ErrorModel,
            /// and a non-request becomes a ConnectionErrorModel. Both are sent back instead of
            /// ending the session, and each response copies the request's CommunicationSerialNumber
            /// so the client can pair them. On exit, the finally block cleans up the executor's
            /// registrations and connection.
            /// </summary>
            public void Run()
            {
                RemotePort = 0;
                try {
                    var remoteEP = _client.Client.RemoteEndPoint as IPEndPoint;
                    if (remoteEP != null) {
                        RemotePort = remoteEP.Port;
                    }
                }
                catch { }
                _access.WriteLog(LogLevel.Debug, string.Format("[LocalSocketServer][{0}] : Connection opened.", RemotePort), 0);
                BaseResponseModel res = null;
                try {
                    using (var stream = _client.GetStream()) {
                        // Creating and starting the sender under the lock means a concurrent
                        // AddEvent sees either no sender or a running one.
                        lock (_evSenderSyncRoot) {
                            _evSender = new EventSender(stream, _access);
                            _evSender._runningThread = new Thread(_evSender.Proc);
                            _evSender._runningThread.Start();
                        }
                        BaseRequestModel req = null;
                        while (true) {
                            // Every path that doesn't return assigns res, so this inner loop runs
                            // once per request.
                            do {
                                try {
                                    // A received model that isn't a request becomes null here and
                                    // is answered with "Invalid request type.".
                                    req = BaseModel.ReceiveModel(stream) as BaseRequestModel;
                                    try {
                                        if (req == null) {
                                            res = new ConnectionErrorModel { ErrorMsg = "Invalid request type." };
                                        }
                                        else {
                                            // Execute is handed this executor, so request code in
                                            // the same assembly can reach AddEvent, RemoveEvent,
                                            // GetProjectName and ApplicationName.
                                            res = req.Execute(_access, this);
                                        }
                                        // Skipped for an invalid request, which has no serial
                                        // number to echo.
                                        if (req != null) {
                                            res.CommunicationSerialNumber = req.CommunicationSerialNumber;
                                        }
                                    }
                                    catch (Exception e) {
                                        // Execution failures go back to the client with the
                                        // message and HRESULT, and the loop goes on to the next
                                        // read.
                                        res = new ErrorModel {
                                            ErrorMsg = e.Message,
                                            HResult = System.Runtime.InteropServices.Marshal.GetHRForException(e)
                                        };
                                        if (req != null) {
                                            res.CommunicationSerialNumber = req.CommunicationSerialNumber;
                                        }
                                    }
                                }
                                catch (ConnectionClosedException) {
                                    // 通信切断された
                                    return;
                                }
                                catch (IOException e) {
                                    // Interrupted, aborted, refused or reset socket errors are
                                    // treated as a closed connection and end Run quietly. Any
                                    // other I/O error is reported to the client and reading
                                    // continues.
                                    var sockErr = e.InnerException as SocketException;
                                    if (sockErr != null) {
                                        if (sockErr.SocketErrorCode == SocketError.Interrupted || sockErr.SocketErrorCode == SocketError.ConnectionAborted 
                                                || sockErr.SocketErrorCode == SocketError.ConnectionRefused || sockErr.SocketErrorCode == SocketError.ConnectionReset) {
                                            // 通信切断された
                                            return;
                                        }
                                    }
                                    res = new ConnectionErrorModel { ErrorMsg = e.Message };
                                }
                                catch (Exception e) {
                                    res = new ConnectionErrorModel { ErrorMsg = e.Message };
                                }
                            } while (res == null);
                            // Locks the same object EventSender locks before writing, so a
                            // response and an event or keep-alive never interleave their bytes.
                            lock (stream) {
                                res.SendModel(stream);
                            }
                        }
                    }
                }
                catch (IOException e) {
                    // Reached when sending a response fails. The four closing socket errors go
                    // unlogged; other errors are logged at Info.
                    var sockErr = e.InnerException as SocketException;
                    if (sockErr != null) {
                        if (sockErr.SocketErrorCode != SocketError.Interrupted && sockErr.SocketErrorCode != SocketError.ConnectionAborted
                                && sockErr.SocketErrorCode != SocketError.ConnectionRefused && sockErr.SocketErrorCode != SocketError.ConnectionReset) {
                            _access.WriteLog(LogLevel.Info, string.Format("[LocalSocketServer] SocketException occured. : {0}", sockErr.SocketErrorCode), System.Runtime.InteropServices.Marshal.GetHRForException(e));
                        }
                    }
                    else {
                        _access.WriteLog(LogLevel.Info, string.Format("[LocalSocketServer] IOException occured. {0}", e.Message), System.Runtime.InteropServices.Marshal.GetHRForException(e));
                    }
                }
                catch (Exception e) {
                    _access.WriteLog(LogLevel.Error, string.Format("[LocalSocketServer] {0}", e.Message), System.Runtime.InteropServices.Marshal.GetHRForException(e));
                }
                finally {
                    // Leaves the event list first, then Stop closes the client and joins the
                    // sender thread, and only then is the executor dropped from the running list.
                    RemoveEvent();
                    Stop();
                    lock (_server._runningAccesserList) {
                        _server._runningAccesserList.Remove(this);
                    }
                    _access.WriteLog(LogLevel.Debug, string.Format("[LocalSocketServer][{0}] : Connection closed.", RemotePort), 0);
                }
            }

            /// <summary>
            /// Removing an executor that isn't listed changes nothing, so Run's finally can call
            /// this unconditionally.
            /// </summary>
            internal void RemoveEvent()
            {
                lock (_server._eventAccesserList) {
                    _server._eventAccesserList.Remove(this);
                }
            }

            /// <summary>
            /// The Contains check keeps registrations unique, so OnEvent queues each event once per
            /// executor even if registration repeats.
            /// </summary>
            internal void AddEvent()
            {
                lock (_server._eventAccesserList) {
                    if (!_server._eventAccesserList.Contains(this)) {
                        _server._eventAccesserList.Add(this);
                    }
                }
            }

            internal string GetProjectName()
            {
                return _server._projectName;
            }

            internal string ApplicationName { get; set; } //外部データアクセス用のアプリケーション名
        }

        /// <summary>
        /// Derives the project name from the config file name. "Line1.orin.xml" loses the whole
        /// double extension, matched case-insensitively, giving "Line1", while "Line1.xml" goes
        /// through GetFileNameWithoutExtension and also gives "Line1".
        /// </summary>
        public LocalSocketServer(IDataAccess access, string configPath)
        {
            _access = access;
            var configFileName = Path.GetFileName(configPath);
            if (configFileName.ToLower().EndsWith(CONFIG_FILE_EXT.ToLower())) {
                _projectName = configFileName.Substring(0, configFileName.Length - CONFIG_FILE_EXT.Length);
            }
            else {
                _projectName = Path.GetFileNameWithoutExtension(configFileName);
            }
        }

        /// <summary>
        /// Takes the same lock(this) as Stop, so Start and Stop don't interleave. If
        /// _listener.Start throws, for instance on a port in use, the exception reaches the caller
        /// with _running already true.
        /// </summary>
        public void Start()
        {
            lock (this) {
                _running = true;
                // Bound here rather than on the listen thread, so a Stop that comes at once still
                // finds the listener to close.
                // Binds to loopback only, so only processes on this machine can connect.
                _listener = new TcpListener(IPAddress.Loopback, GetServerPort());
                _listener.Start();
                _listenThread = new Thread(ListenProc);
                _listenThread.Start();
            }
        }

        /// <summary>
        /// Shuts down in order: listener, listen thread, senders of registered executors, then
        /// every running executor and its thread. Stopping the listener makes the blocked
        /// AcceptTcpClient throw, which ends ListenProc; _running is already false, so that
        /// exception isn't logged.
        /// </summary>
        public void Stop()
        {
            lock (this) {
                _running = false;
                if (_listener != null) {
                    try {
                        _listener.Stop();
                    }
                    catch { }
                    _listener = null;
                }
                if (_listenThread != null) {
                    try {
                        _listenThread.Join();
                    }
                    catch (Exception e) {
                        _access.WriteLog(LogLevel.Error, e.Message, System.Runtime.InteropServices.Marshal.GetHRForException(e));
                    }
                    _listenThread = null;
                }

                // event送信
                lock (_eventAccesserList) {
                    // exec.Stop closes the client and joins only the sender thread, not
                    // ProcThread, so it doesn't wait on this lock. Those executors' RemoveEvent
                    // calls wait for the lock until the loop ends, so the list isn't changed under
                    // the foreach.
                    foreach (var exec in _eventAccesserList) {
                        exec.Stop();
                    }
                }

                // runningサーバー処理停止
                List<ServerSideExecutor> runningList = null;
                lock (_runningAccesserList) {
                    // A copy is iterated because each stopped executor's Run removes itself from
                    // _runningAccesserList under its lock. The listen thread has already been
                    // joined, so no new executor can be added after the copy.
                    runningList = new List<ServerSideExecutor>(_runningAccesserList);
                }
                foreach (var serv in runningList) {
                    serv.Stop();
                }
                // runningサーバー処理停止　待ち
                foreach (var serv in runningList) {
                    if (serv.ProcThread != null) {
                        try {
                            serv.ProcThread.Join();
                        }
                        catch (Exception e) {
                            _access.WriteLog(LogLevel.Error, e.Message, System.Runtime.InteropServices.Marshal.GetHRForException(e));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executors registered through ServerSideExecutor.AddEvent(); OnEvent delivers only to
        /// these.
        /// </summary>
        private List<ServerSideExecutor> _eventAccesserList = new List<ServerSideExecutor>();
        /// <summary>
        /// Executors whose Run thread is started or about to start; ListenProc adds each one before
        /// starting its thread, and Run removes it when it ends.
        /// </summary>
        private List<ServerSideExecutor> _runningAccesserList = new List<ServerSideExecutor>();

        /// <summary>
        /// Holds the list lock while each executor takes its sender lock to enqueue. An executor
        /// whose Stop is disposing its sender holds that lock, so this call waits until that sender
        /// thread has ended.
        /// </summary>
        public void OnEvent(BaseModel msg)
        {
            lock (_eventAccesserList) {
                foreach (var exec in _eventAccesserList) {
                    exec.AddEvent(msg);
                }
            }
        }

        /// <summary>
        /// Accepts until _running is false or AcceptTcpClient throws. An exception while still
        /// running is logged as a warning and ends accepting for good.
        /// </summary>
        private void ListenProc()
        {
            try {
                while (_running) {
                    var client = _listener.AcceptTcpClient();
                    var exec = new ServerSideExecutor(client, _access, this);
                    exec.ProcThread = new Thread(exec.Run);
                    lock (_runningAccesserList) {
                        _runningAccesserList.Add(exec);
                    }
                    exec.ProcThread.Start();
                }
            }
            catch (Exception e) {
                if (_running) {
                    _access.WriteLog(LogLevel.Warning, e.Message, System.Runtime.InteropServices.Marshal.GetHRForException(e));
                }
            }
        }
        /// <summary>
        /// Writes one client's queued events and keep-alives from its own thread. AddEvent is the
        /// producer side and Proc the consumer; Dispose stops Proc, which otherwise ends only on a
        /// write failure.
        /// </summary>
        class EventSender : IDisposable
        {
            private NetworkStream _stream;
            private IDataAccess _access;
            public Thread _runningThread;
            private Queue<BaseModel> _eventQueue = new Queue<BaseModel>();
            /// <summary>
            /// Stays set exactly while the queue holds items. AddEvent sets it and Proc resets it
            /// after taking the last item, both under the queue lock.
            /// </summary>
            private ManualResetEvent _queueEvent = new ManualResetEvent(false);
            private ManualResetEvent _stopEvent = new ManualResetEvent(false);

            public EventSender(NetworkStream stream, IDataAccess access)
            {
                _stream = stream;
                _access = access;
            }

            public void Proc()
            {
                _access.WriteLog(LogLevel.Debug, "EventSender : Event notify loop started.", 0);
                try {
                    var handles = new WaitHandle[] {
                        _stopEvent, _queueEvent
                    };
                    // Starts as WaitTimeout so the loop is entered; index 0 (_stopEvent) ends it.
                    // WaitAny returns the lowest signaled index, so a stop wins over pending
                    // events, which are left unsent.
                    int ret = WaitHandle.WaitTimeout;
                    while (ret != 0) { // stopEvent以外
                        ret = WaitHandle.WaitAny(handles, KEEP_ALIVE_INTERVAL);
                        if (ret == 1) { // event
                            BaseModel msg = null;
                            lock (_eventQueue) {
                                // Can't find the queue empty, because _queueEvent is set only
                                // while items are queued.
                                msg = _eventQueue.Dequeue();
                                _access.WriteLog(LogLevel.Debug, "EventSender : Event accepted.", 0);
                                if (_eventQueue.Count == 0) {
                                    _queueEvent.Reset();
                                }
                            }
                            _access.WriteLog(LogLevel.Debug, "EventSender : Notify start.", 0);
                            // Sent outside the queue lock, so AddEvent isn't held up by a slow
                            // network write.
                            lock (_stream) {
                                msg.SendModel(_stream);
                            }
                            _access.WriteLog(LogLevel.Debug, "EventSender : Notify successed.", 0);
                        }
                        else if (ret == WaitHandle.WaitTimeout) { // keep alive
                            lock (_stream) {
                                var alive = new KeepAliveModel();
                                alive.SendModel(_stream);
                            }
                        }
                    }
                }
                catch (IOException e) {
                    // Closing socket errors end the loop quietly; any other failure is logged at
                    // Debug before the loop exits.
                    var sockEx = e.InnerException as SocketException;
                    if (sockEx != null) {
                        if (sockEx.SocketErrorCode == SocketError.Interrupted || sockEx.SocketErrorCode == SocketError.ConnectionAborted || sockEx.SocketErrorCode == SocketError.ConnectionReset) {
                            // キャンセルされた
                            return;
                        }
                    }
                    _access.WriteLog(LogLevel.Debug, e.Message, 0);
                }
                catch (Exception e) {
                    _access.WriteLog(LogLevel.Debug, e.Message, 0);
                }
                _access.WriteLog(LogLevel.Debug, "EventSender : Event notify loop exited.", 0);
            }

            public void AddEvent(BaseModel msg)
            {
                lock (_eventQueue) {
                    _eventQueue.Enqueue(msg);
                    _queueEvent.Set();
                    _access.WriteLog(LogLevel.Debug, "EventSender : Event added.", 0);
                }
            }

            /// <summary>
            /// Signals the loop to stop, waits for _runningThread to end and then releases the wait
            /// handles.
            /// </summary>
            public void Dispose()
            {
                _stopEvent.Set();
                _runningThread.Join();
                // Closed only after the join, so Proc never waits on a closed handle.
                _queueEvent.Close();
                _stopEvent.Close();
            }
        }
    }
}
