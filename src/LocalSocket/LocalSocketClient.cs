/*
 * Connects to a local TCP server and exchanges request and response models over one stream,
 * matching each response to its request by a serial number. Send registers a ResponseController in
 * _responseMap and blocks until the reader thread running EventProc fills it and signals it, the
 * Timeout passes, or Disconnect wakes it. The same reader thread raises OnMessage, OnChangeItem
 * and OnChangeState on separate tasks for pushed events. Event subscriptions are
 * reference-counted, so the first handler sends the register request and the last removal sends
 * the unregister request. Open must succeed before any request; Disconnect closes the connection,
 * wakes every waiter, joins the reader and raises ConnectionClosed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket
{
  /// <summary>
  /// ローカルソケット通信可能なクライアントクラス
  /// </summary>
  public class LocalSocketClient : IDisposable
  {
    #region private
    TcpClient _client = null;
    NetworkStream _stream = null;
    /// <summary>
    /// Next request serial number, read and incremented only under the _responseMap lock, so
    /// concurrent Sends get distinct numbers.
    /// </summary>
    int _serialNumber = 0;
    bool _disposed = false;
    /// <summary>
    /// True once the register request has been acknowledged on the current connection; Disconnect
    /// clears it so a later Open sends it again.
    /// </summary>
    bool _eventRegisted = false;
    #endregion

    #region events
    /// <summary>
    /// 接続を切断したときに発生します。
    /// </summary>
    public event EventHandler ConnectionClosed;

    /// <summary>
    /// Runs synchronously on whichever thread called Disconnect, which may be the helper thread
    /// started when EventProc ends.
    /// </summary>
    protected virtual void OnConnectionClosed(EventArgs e)
    {
      // ConnectionClosedにイベントハンドラが１つでも登録されていれば、発生させる
      if (this.ConnectionClosed != null)
      {
        this.ConnectionClosed(this, e);
      }
    }
    #endregion

    #region publics
    /// <summary>
    /// 通信状態を取得します。
    /// </summary>
    public bool IsOpen
    {
      get
      {
        // Uses the same lock as Open and Disconnect, so the answer never reflects a half-opened or
        // half-closed client.
        lock (this)
        {
          return _client != null && _client.Connected;
        }
      }
    }

    /// <summary>
    /// Always opens immediately; timeout is in milliseconds.
    /// </summary>
    public LocalSocketClient(int timeout)
      : this(true, timeout)
    { }

    /// <summary>
    /// Milliseconds each Send waits for its reply; missing it closes the connection.
    /// </summary>
    public int Timeout { get; private set; }

    //レスポンス受信時に通知するためのコントローラ
    private Dictionary<int, ResponseController> _responseMap = new Dictionary<int, ResponseController>();
    /// <summary>
    /// Guards _eventRef and _eventRegisted.
    /// </summary>
    private object _eventLocker = new object();
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public LocalSocketClient(bool autoOpen=true, int timeout=5000)
    {
      this.Timeout = timeout;
      // With autoOpen, any connection failure escapes from the constructor.
      if (autoOpen) Open();
    }

    /// <summary>
    /// ローカルソケットサーバサービスに接続します。
    /// </summary>
    public void Open()
    {
      lock (this)
      {
        if (_disposed) throw new ObjectDisposedException("LocalSocketClient");
        // A second Open on a live connection does nothing except the event registration check
        // below.
        if (this.IsOpen == false)
        {
          try
          {
            _client = new TcpClient();
            // Only localhost is used; the port comes from LocalSocketServer.GetServerPort.
            _client.Connect("localhost", LocalSocketServer.GetServerPort());
          }
          catch(Exception)
          {
            // A failed Connect leaves the new client's socket open until it is closed.
            if (_client != null) _client.Close();
            _client = null;
            throw;  //再スロー
          }
          _stream = _client.GetStream();
          // Each connection gets its own reader thread, which Disconnect later joins.
          _msgThread = new Thread(EventProc);
          _msgThread.Start();
        }
      }
      // Outside lock(this), this re-sends the register request when handlers are still attached,
      // without holding that lock while Send waits for the acknowledgement.
      RegisterEvent();
    }

    ~LocalSocketClient()
    {
      Disconnect();
    }

    /// <summary>
    /// リクエストデータを送信して、そののレスポンスを同期して待つ同期関数
    /// </summary>
    /// <typeparam name="REQ"></typeparam>
    /// <typeparam name="RES"></typeparam>
    /// <param name="graph"></param>
    /// <returns></returns>
    private RES Send<REQ, RES>(REQ graph)
     where REQ : BaseRequestModel
     where RES : BaseResponseModel
    {

      BaseResponseModel ret = null;

      // The controller and its wait handle are disposed once the wait ends, on every path.
      using (ResponseController rc = new ResponseController())
      {
        lock (_responseMap)
        {
          // Checked under the same lock Disconnect takes first, so a request is either refused
          // here or already in the map when Disconnect wakes all waiters.
          if (IsOpen == false)
            throw new ConnectionClosedException();
          // Serial numbers start at 0: the first request carries 0, the next 1, and so on.
          graph.CommunicationSerialNumber = _serialNumber;
          _serialNumber++;

          //通信コントローラを登録して、レスポンス受信時のシグナルを待つ
          _responseMap[graph.CommunicationSerialNumber] = rc;
          graph.SendModel(_stream);
        }
        try
        {
          // Returns true when the reader delivered a reply or Disconnect woke the wait.
          if (rc.Event.WaitOne(this.Timeout))
          {
            //切断の為にイベントが発行された
            if (rc.Model == null) throw new ConnectionClosedException();

            ret = rc.Model;
          }
          else
          {
            // After a timeout the connection is closed, and the waiting request fails with
            // TimeoutException.
            Disconnect();
            throw new TimeoutException();
          }
        }
        finally
        {
          //Dictionaryから削除
          lock (_responseMap)
          {
            // Removed on every path, so a late reply for this serial number finds no entry and is
            // dropped.
            _responseMap.Remove(graph.CommunicationSerialNumber);
          }
        }
      }

      //エラーモデル応答の場合は、コネクションを維持できないのでクローズする
      if (ret is ErrorModel)
      {
        // Only a ConnectionErrorModel ends the connection; any other ErrorModel just fails this
        // request.
        if (ret is ConnectionErrorModel)
          Disconnect();
        throw new DataTransfarException(((ErrorModel)ret).ErrorMsg);
      }

      //指定されたレスポンスではない場合
      if (!(ret is RES))
        throw new InvalidCastException();

      //SerialNumberが一致しない応答を受信した時は、シーケンスが崩壊しているので、通信を切る
      if (ret.CommunicationSerialNumber != graph.CommunicationSerialNumber)
        throw new InvalidOperationException();

      return (RES)ret;

    }

    /// <summary>
    /// OPC Daサーバから値を取得する。
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    public GetValueResponseModel GetValue(GetValueRequestModel req)
    {
      return Send<GetValueRequestModel, GetValueResponseModel>(req);
    }

    /// <summary>
    /// OPC DAサーバへ値を送信する。
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    public PutValueResponseModel PutValue(PutValueRequestModel req)
    {
      return Send<PutValueRequestModel, PutValueResponseModel>(req);
    }

    /// <summary>
    /// コントローラ名一覧を取得する。
    /// </summary>
    /// <returns></returns>
    public string[] GetControllerNames()
    {
      GetControllerNamesResponseModel res = Send<GetControllerNamesRequestModel, GetControllerNamesResponseModel>(new GetControllerNamesRequestModel());
      // A missing list yields null rather than an empty array.
      if (res.ControllerNames != null)
        return res.ControllerNames.ToArray();
      return null;
    }

    /// <summary>
    /// 指定したコントローラのアイテム名一覧を取得する。
    /// </summary>
    /// <param name="controllerName"></param>
    /// <returns></returns>
    public string[] GetItemNames(string controllerName)
    {
      GetItemNamesResponseModel res = Send<GetItemNamesRequestModel, GetItemNamesResponseModel>(new GetItemNamesRequestModel() { ControllerName = controllerName });
      if (res.ItemNames != null)
        return res.ItemNames.ToArray();
      return null;
    }

    /// <summary>
    /// ユーザスクリプトで定義されたコントローラのExecuteRequestを実行して、結果を返す。
    /// </summary>
    /// <param name="controllerName"></param>
    /// <param name="command"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public object Execute(string controllerName, string command, object args)
    {
      return Send<ExecuteRequestModel, ExecuteResponseModel>(new ExecuteRequestModel() { ControllerName = controllerName, Command = command, Args = args }).Result;
    }
    /// <summary>
    /// Engineに直接コマンドを実行要求して、結果を返す
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public object ExecuteEngine(string command)
    {
      // An empty controller name addresses the engine instead of a controller.
      return Send<ExecuteRequestModel, ExecuteResponseModel>(new ExecuteRequestModel() { ControllerName = string.Empty, Command = command, Args = null }).Result;
    }

    /// <summary>
    /// 起動プロジェクトを取得する
    /// </summary>
    /// <returns></returns>
    public string GetProjectName()
    {
      return Send<GetProjectNameRequestModel, GetProjectNameResponseModel>(new GetProjectNameRequestModel()).ProjectName;
    }

    /// <summary>
    /// コネクションストリングを指定して、クエリを実行して結果を取得する。
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public DataTable HistoryExecute(string command)
    {
      // Result layout: element 0 is the column-name array and each later element is one row's
      // values.
      object r = this.Send<HistoryExecuteRequestModel, HistoryExecuteResponseModel>(new HistoryExecuteRequestModel() { Command = command }).Result;
      
      object[] objs = r as object[];
      // No result, or an empty array, gives null rather than an empty table.
      if (objs == null || objs.Length == 0)
        return null;

      int i = 0;
      string[] cols = (string[])objs[i];
      DataTable dt = new DataTable();
      for (int j = 0; j < cols.Length; j++)
      {
        // Every column has type object, so values keep whatever types were received.
        dt.Columns.Add(cols[j], typeof(object));
      }
      i++;

      //配列ベースで値をセット
      for (; i < objs.Length; i++)
      {
        // Example: {{"a","b"}, {1,2}, {3,4}} gives columns a and b with rows (1,2) and (3,4); a
        // row longer than the column list makes Rows.Add throw.
        dt.Rows.Add((object[])objs[i]);
      }
      return dt;

    }

    /// <summary>
    /// ヒストリの指定機械の親接続文字列を返す。親の場合は空文字列
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public string HistoryGetConnectionString(int index = 1)
    {
      return this.Send<HistoryGetConnectionStringRequestModel, HistoryGetConnectionStringResponseModel>(new HistoryGetConnectionStringRequestModel() { Index = index }).ConnectionString;
    }

    /// <summary>
    /// ヒストリー機能を持っているかを返す
    /// </summary>
    /// <returns></returns>
    public bool HistoryIsEnable()
    {
      return this.Send<HistoryIsEnableRequestModel, HistoryIsEnableResponseModel>(new HistoryIsEnableRequestModel()).IsEnabled;
    }

    /// <summary>
    /// 現在の保持件数を取得する
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public int HistoryGetMaxCount(int index = 1)
    {
      return this.Send<HistoryGetMaxCountRequestModel, HistoryGetMaxCountResponseModel>(new HistoryGetMaxCountRequestModel() { Index = index }).Count;
    }

    /// <summary>
    /// 現在のテーブル名を取得する
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public string HistoryGetTableName(int index = 1)
    {
      return this.Send<HistoryGetTableNameRequestModel, HistoryGetTableNameResponseModel>(new HistoryGetTableNameRequestModel() { Index = index }).TableName;
    }

    /// <summary>
    /// Each command reply is expected to be an AckModel and carries nothing else.
    /// </summary>
    private void CommandExecute(string controller, string item, CommandType type)
    {
      CommandExecuteRequestModel model = new CommandExecuteRequestModel() { ControllerName = controller, ItemName = item, Command = type, Args = null };
      Send<CommandExecuteRequestModel, AckModel>(model);
    }

    /// <summary>
    /// コントローラ内の全アイテムのスナップショット値を更新する。formatコマンドに対応して、スナップショット値が変換できる場合は
    /// 変換も行う。
    /// </summary>
    /// <param name="controllerName"></param>
    public void ControllerSnapshot(string controllerName)
    {
      // An empty item name addresses the whole controller, unlike ItemSnapshot.
      CommandExecute(controllerName, string.Empty, CommandType.Snapshot);
    }
    /// <summary>
    /// コントローラ要求を開始する
    /// </summary>
    /// <param name="controllerName"></param>
    public void ControllerStart(string controllerName)
    {
      CommandExecute(controllerName, string.Empty, CommandType.Start);
    }
    /// <summary>
    /// コントローラの要求を停止する。又は、未接続状態にする
    /// </summary>
    /// <param name="controllerName"></param>
    public void ControllerStop(string controllerName)
    {
      CommandExecute(controllerName, string.Empty, CommandType.Stop);
    }
    /// <summary>
    /// アイテムのスナップショット値を更新する。formatコマンドに対応して、スナップショット値が変換できる場合は変換も行う。
    /// </summary>
    /// <param name="controllerName"></param>
    /// <param name="itemName"></param>
    public void ItemSnapshot(string controllerName, string itemName)
    {
      CommandExecute(controllerName, itemName, CommandType.Snapshot);
    }
    /// <summary>
    /// アイテムを登録する。既に同一アイテムが登録されていた場合は、何も処理しなリン。
    /// </summary>
    /// <param name="controllerName"></param>
    /// <param name="model"></param>
    public void AddItem(string controllerName, AddItemModel model)
    {
      // Only what GetParameter returns is sent; the AddItemModel itself is not.
      AddItemRequestModel request = new AddItemRequestModel() { ControllerName = controllerName, Args = model.GetParameter()};
      Send<AddItemRequestModel, AckModel>(request);
    }

    private void RemoveItemImpl(string controllerName, object index)
    {
      // Index is boxed as object so one request type carries either an int or a string.
      RemoveItemRequestModel model = new RemoveItemRequestModel() { ControllerName = controllerName, Index = index };
      Send<RemoveItemRequestModel, AckModel>(model);
    }

    /// <summary>
    /// 指定したIndexのアイテムを削除する。注意： intとstringをそのままメソッドオーバーロードに使用できない為、関数名を切り替えています。
    /// </summary>
    /// <param name="controllerName"></param>
    /// <param name="index"></param>
    public void RemoveItem(string controllerName, int index)
    {
      RemoveItemImpl(controllerName, index);
    }
    /// <summary>
    /// 指定したIndexのアイテムを削除する
    /// </summary>
    /// <param name="controllerName"></param>
    /// <param name="index"></param>
    public void RemoveItem(string controllerName, string index)
    {
      RemoveItemImpl(controllerName, index);
    }
    #endregion

    #region eventCallbackAndEvent
    private void RegisterEvent()
    {
      lock (_eventLocker)
      {
        // Sends only when a handler is attached, the connection is open, and it has not been sent
        // on this connection yet.
        if (_eventRef > 0 && this.IsOpen && _eventRegisted == false)
        {
          Send<RegistEventRequestModel, AckModel>(new RegistEventRequestModel());
          _eventRegisted = true;
        }
      }
    }

    /// <summary>
    /// イベントの登録
    /// </summary>
    private void AddEventRef()
    {
      lock (_eventLocker)
      {
        // Incremented before registering, so RegisterEvent sees the new handler's reference.
        _eventRef++;
        try
        {
          RegisterEvent();
        }
        catch
        {
          // No handler is attached when the register request fails, so the reference goes too.
          _eventRef--;
          throw;
        }
      }
    }
    /// <summary>
    /// イベントの登録解除
    /// </summary>
    private int ReleaseEventRef()
    {
      lock (_eventLocker)
      {
        // A release with no references left returns 0 and sends nothing.
        if (_eventRef == 0) return 0;

        _eventRef--;
        // The unregister request goes only when the last reference is released while still
        // connected; when closed, Disconnect has already cleared the flag.
        if (_eventRef == 0 && this.IsOpen)
        {
          Send<UnregistEventRequestModel, AckModel>(new UnregistEventRequestModel());
          _eventRegisted = false;
        }
        return _eventRef;
      }
    }
    /// <summary>
    /// isolatを通知するイベント
    /// </summary>
    private event OnMessageEventHandler OnMessageImpl;
    /// <summary>
    /// Adding a handler counts as one reference; removing detaches it first and then releases one
    /// reference.
    /// </summary>
    public event OnMessageEventHandler OnMessage
    {
      add
      {
        // The reference is taken before the handler is attached. If the register request throws,
        // the reference is released again and no handler is added.
        AddEventRef();
        OnMessageImpl += value;
      }
      remove
      {
        OnMessageImpl -= value;
        ReleaseEventRef();
      }
    }

    /// <summary>
    /// CaoValueに値変化が起こった時に通知するイベント
    /// </summary>
    private event OnChangeItemEventHandler OnChangeItemImpl;

    /// <summary>
    /// Shares the same reference count as the other two events, so one register request covers all
    /// three.
    /// </summary>
    public event OnChangeItemEventHandler OnChangeItem
    {
      add
      {
        AddEventRef();
        OnChangeItemImpl += value;
      }
      remove
      {
        OnChangeItemImpl -= value;
        ReleaseEventRef();
      }
    }

    /// <summary>
    /// CaoControllerのステータスに変化が起こったときに通知するイベント
    /// </summary>
    private event OnChangeStateEventHandler OnChangeStateImpl;
    public event OnChangeStateEventHandler OnChangeState
    {
      add
      {
        AddEventRef();
        OnChangeStateImpl += value;
      }
      remove
      {
        OnChangeStateImpl -= value;
        ReleaseEventRef();
      }
    }

    /// <summary>
    /// Reader thread of the current connection; replaced on each Open.
    /// </summary>
    Thread _msgThread = null;
    /// <summary>
    /// Number of attached handlers across all three events.
    /// </summary>
    int _eventRef = 0;


    /// <summary>
    /// interactiveで受信したメッセージを通知
    /// </summary>
    private void EventProc()
    {
      // Captured so the cleanup below can tell whether the connection has since been replaced.
      var client = _client;
      try
      {
        while (true)
        {
          // Blocks until the next model arrives; a closed stream ends the loop with an exception.
          object ret = BaseModel.ReceiveModel(_stream);

          //エラー応答を受信した場合は、サーバ-クライアント間で通信されるべきでない応答を受信したので、
          //再スローして、通信を閉じる
          if (ret is ConnectionErrorModel)
            throw new DataTransfarException(((ErrorModel)ret).ErrorMsg);

          if (ret is KeepAliveModel)
          {
            //keepAlive
            //無視する。
          }
          else if (ret is CaoSQLMessageEventModel)
          {
            // Handlers run on a task so a slow handler does not stall replies; the order in which
            // event handlers run is therefore not fixed.
            Task t = new Task(() =>
              {
                if (OnMessageImpl != null)
                  OnMessageImpl(this, new OnMessageEventArgs((CaoSQLMessageEventModel)ret));
              });
            t.Start();
          }
          else if (ret is ChangeItemEventModel)
          {
            //change CaoValue
            Task t = new Task(() =>
              {
                if (OnChangeItemImpl != null)
                  OnChangeItemImpl(this, new OnChangeItemEventArgs((ChangeItemEventModel)ret));
              });
            t.Start();
          }
          else if (ret is ChangeStateEventModel)
          {
            //change controller state
            Task t = new Task(() =>
              {
                if (OnChangeStateImpl != null)
                  OnChangeStateImpl(this, new OnChangeStateEventArgs((ChangeStateEventModel)ret));
              });
            t.Start();
          }
          else if (ret is ConnectionErrorModel)
          {
            //無条件に例外を起こし、下位の終了処理に回す
            throw new InvalidOperationException(((ConnectionErrorModel)ret).ErrorMsg);
          }
          else if (ret is BaseResponseModel)
          {
            //その他通常の応答の場合はマッピングされているサンプルを通知
            BaseResponseModel br = (BaseResponseModel)ret;
            lock (_responseMap)
            {
              // A reply whose request already timed out or finished has no entry and is dropped.
              if (_responseMap.ContainsKey(br.CommunicationSerialNumber))
              {
                _responseMap[br.CommunicationSerialNumber].Model = br;
                _responseMap[br.CommunicationSerialNumber].Event.Set();
              }
            }
          }
          else
          {
            //未サポートのタイプならDisconnectして終了
            throw new InvalidOperationException();
          }
        }
      }
      catch (IOException ioe)
      {
        //クライアントから切断された場合は、正常な終了コース
        SocketException se = ioe.InnerException as SocketException;
        if (se != null)
        {
          // These socket errors are treated as a normal close and are not traced; the finally
          // block still runs.
          switch (se.SocketErrorCode)
          {
            case SocketError.Interrupted:
            case SocketError.ConnectionAborted:
            case SocketError.ConnectionRefused:
            case SocketError.ConnectionReset:
              return;
          }
        }
        // Any other I/O failure is traced before the connection is closed.
        Trace.WriteLine(ioe);
      }
      catch (Exception e)
      {
        Trace.WriteLine(e);
      }
      finally
      {
        //２重に実行するので注意
        // Only while the connection is still the one this loop read: after a Disconnect and Open
        // it would close the new one.
        new Thread(() => { if (_client == client) Disconnect(); }).Start();
      }
    }
    #endregion

    #region publicMethods
    /// <summary>
    /// インスタンスを破棄します。
    /// GCに回収される前に明示的に破棄したい場合に写像します。
    /// </summary>
    public void Dispose()
    {
      // The disposed flag is set after disconnecting, and later Open calls throw
      // ObjectDisposedException.
      Disconnect();
      GC.SuppressFinalize(this);
      _disposed = true;
    }

    /// <summary>
    /// このコントローラから切断します。
    /// </summary>
    public void Disconnect()
    {
      Thread msgThread;
      // Takes _responseMap before this, the same order Send uses when it checks IsOpen under
      // _responseMap.
      lock (_responseMap)
      {
        lock (this)
        {
          // A repeated call returns here, so ConnectionClosed is raised once per connection.
          if (_client == null)
            return;
          try
          {
            // Errors while closing are ignored; the connection is treated as gone either way.
            _stream.Dispose();
          }
          catch { }

          try
          {
            _client.Close();
          }
          catch
          {
          }
          _stream = null;
          _client = null;

          msgThread = _msgThread;
          _msgThread = null;

          //待機中のリクエストに通知を送る。
          foreach (KeyValuePair<int, ResponseController> item in _responseMap)
          {
            // Wakes every waiting Send without a Model, which it reports as
            // ConnectionClosedException.
            item.Value.Event.Set();
          }
        }
      }
      // Joined outside the locks: EventProc may be waiting for _responseMap to route a reply.
      if (msgThread != null)
        msgThread.Join();
      //もし、CaoSQLのイベント登録済みの場合は、無効にする
      lock (_eventLocker)
      {
        // The server forgets the registration with the connection, so the next Open must send it
        // again.
        _eventRegisted = false;
      }

      this.OnConnectionClosed(new EventArgs());
    }
    #endregion

    /// <summary>
    /// One pending request: the reader thread sets Model and then signals Event, and Send reads
    /// Model after the wait.
    /// </summary>
    private class ResponseController : IDisposable
    {
      public ManualResetEvent Event { get; private set; }
      public BaseResponseModel Model { get; set; }

      public ResponseController()
      {
        // Created unsignalled; it is signalled once, either for a reply or for a disconnect.
        Event = new ManualResetEvent(false);
      }

      public void Dispose()
      {
        // Nulling Event makes a second Dispose, or the finalizer afterwards, do nothing.
        if (Event != null)
        {
          Event.Dispose();
          Event = null;
        }
        GC.SuppressFinalize(this);
      }

      ~ResponseController()
      {
        if (Event != null)
        {
          Event.Dispose();
          Event = null;
        }
      }
    }
  }
}
