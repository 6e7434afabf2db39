namespace CaoSQLExternalTriggerDispatcher.LocalSocket
{
    /// <summary>
    /// OnMessageEventHandler
    /// </summary>
    public delegate void OnMessageEventHandler(object sender, OnMessageEventArgs e);

    /// <summary>
    /// OnChangeItemEventHandler
    /// </summary>
    public delegate void OnChangeItemEventHandler(object sender, OnChangeItemEventArgs e);

    /// <summary>
    /// OnChangeStateEventHandler
    /// </summary>
    public delegate void OnChangeStateEventHandler(object sender, OnChangeStateEventArgs e);
}
