/*
 * Defines the exception raised when a request fails with an error reply, and the argument types
 * handed to the client's event handlers. Each argument type is filled from a received model
 * through an internal constructor, and exposes its values through read-only properties.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket
{
  /// <summary>
  /// データ転送に失敗したときの例外。
  /// </summary>
  public class DataTransfarException : Exception
  {
    /// <summary>
    /// The message is the server's ErrorMsg text taken from the error reply.
    /// </summary>
    public DataTransfarException(string msg) : base(msg)
    { }
  }

  #region eventArgs
  /// <summary>
  /// メッセージイベントの引数。
  /// </summary>
  public class OnMessageEventArgs : EventArgs
  {
    /// <summary>
    /// 送信メッセージ。
    /// </summary>
    public Models.CaoSQLMessageEventModel Message { get; private set; }
    /// <summary>
    /// Holds the received model object itself rather than copying its fields out.
    /// </summary>
    internal OnMessageEventArgs(Models.CaoSQLMessageEventModel msg)
    {
      this.Message = msg;
    }
  }

  /// <summary>
  /// アイテムの変更通知の引数。
  /// </summary>
  public class OnChangeItemEventArgs : EventArgs
  {
    /// <summary>
    /// アイテムの変更が発生したコントローラの名前。
    /// </summary>
    public string ControllerName { get; private set; }
    /// <summary>
    /// アイテムの変更が発生したアイテムの名前。
    /// </summary>
    public string ItemName { get; private set; }

    /// <summary>
    /// The two names are copied when the object is constructed, so a handler reads them as plain
    /// values.
    /// </summary>
    internal OnChangeItemEventArgs(Models.ChangeItemEventModel model)
    {
      this.ControllerName = model.ControllerName;
      this.ItemName = model.ItemName;
    }
  }

  /// <summary>
  /// コントローラの状態変更通知の引数。
  /// </summary>
  public class OnChangeStateEventArgs : EventArgs
  {
    /// <summary>
    /// 状態の変更された、コントローラの名前。
    /// </summary>
    public string ControllerName { get; private set; }
    /// <summary>
    /// コントローラの状態。
    /// </summary>
    public int State { get; private set; }

    /// <summary>
    /// State is passed on as the raw integer from the model, with no mapping applied here.
    /// </summary>
    internal OnChangeStateEventArgs(Models.ChangeStateEventModel model)
    {
      this.ControllerName = model.ControllerName;
      this.State = model.State;
    }
  }
  #endregion
}
