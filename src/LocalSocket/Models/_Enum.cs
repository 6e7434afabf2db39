using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    #region enum CaoVariableParentType

    /// <summary>
    /// CaoVariableParentType
    /// </summary>
    public enum CaoVariableParentType
    {
        /// <summary>Nameless Controller</summary>
        Controller,
        /// <summary>Task</summary>
        Task,
        /// <summary>Robot</summary>
        Robot,
        /// <summary>Extension</summary>
        Extension,
        /// <summary>File</summary>
        File
    }

    #endregion

    #region enum CommandID

    /// <summary>
    /// CommandID
    /// </summary>
    internal enum CommandID
    {
        #region 汎用

        /// <summary>レスポンスベース値</summary>
        ResponseBase = 1000,
        /// <summary>イベントベース値</summary>
        EventBase = 2000,
        /// <summary>成功</summary>
        Ack = 1999,
        /// <summary>失敗</summary>
        Error = -1,
        /// <summary>接続エラー</summary>
        ConnectionError = -2,

        #endregion

        #region リクエスト

        /// <summary>Cao Controller Execute</summary>
        ExecuteRequest = 1,
        /// <summary>GetControllerName</summary>
        GetControllerNameRequest = 2,
        /// <summary>get item names</summary>
        GetItemNameRequest = 3,
        /// <summary>get project names</summary>
        GetProjectNameRequest = 4,
        /// <summary>Getvalue</summary>
        GetValueRequest = 5,
        /// <summary>Putvalue</summary>
        PutValueRequest = 6,
        /// <summary>regist eventsouce</summary>
        RegistEventRequest = 7,
        /// <summary>unregist event source</summary>
        UnregistEventRequest = 8,
        /// <summary>HistoryExecute</summary>
        HistoryExecuteRequest = 9,
        /// <summary>HistoryGetConnectionString</summary>
        HistoryGetConnectionStringRequest = 10,
        /// <summary>HistoryGetEnable</summary>
        HistoryGetEnableRequest = 11,
        /// <summary>HistoryGetMaxCount</summary>
        HistoryGetMaxCountRequest = 12,
        /// <summary>HistoryGetTableName</summary>
        HistoryGetTablenameRequest = 13,
        /// <summary>ExecuteCommand</summary>
        CommandExecuteRequest = 14,
        /// <summary>AddItem</summary>
        AddItemRequest = 15,
        /// <summary>RemoveItem</summary>
        RemoveItemRequest = 16,
        /// <summary>SetApplicationName</summary>
        SetApplicationNameRequest = 17,

        /// <summary>GetValue(Optional)</summary>
        GetValueExRequest = 18,
        /// <summary>PutValue(Optional)</summary>
        PutValueExRequest = 19,
        /// <summary>Execute(Optional)</summary>
        ExecuteExRequest = 20,

        #endregion

        #region レスポンス

        /// <summary>Cao Controller Execute のレスポンス</summary>
        ExecuteResponse = CommandID.ResponseBase + CommandID.ExecuteRequest,
        /// <summary>GetControllerName のレスポンス</summary>
        GetControllerNameResponse = CommandID.ResponseBase + CommandID.GetControllerNameRequest,
        /// <summary>GetItemName のレスポンス</summary>
        GetItemNameResponse = CommandID.ResponseBase + CommandID.GetItemNameRequest,
        /// <summary>Getprojectname のレスポンス</summary>
        GetProjectNameResponse = CommandID.ResponseBase + CommandID.GetProjectNameRequest,
        /// <summary>Getvalue のレスポンス</summary>
        GetValueResponse = CommandID.ResponseBase + CommandID.GetValueRequest,
        /// <summary>Putvalue のレスポンス</summary>
        PutValueResponse = CommandID.ResponseBase + CommandID.PutValueRequest,
        /// <summary>HistoryExecute のレスポンス</summary>
        HistoryExecuteResponse = CommandID.ResponseBase + CommandID.HistoryExecuteRequest,
        /// <summary>HistoryGetConnectionString のレスポンス</summary>
        HistoryGetConnectionStringResponse = CommandID.ResponseBase + CommandID.HistoryGetConnectionStringRequest,
        /// <summary>HistoryGetEnable のレスポンス</summary>
        HistoryGetEnableResponse = CommandID.ResponseBase + CommandID.HistoryGetEnableRequest,
        /// <summary>HistoryGetMaxCount のレスポンス</summary>
        HistoryGetMaxCountResponse = CommandID.ResponseBase + CommandID.HistoryGetMaxCountRequest,
        /// <summary>HistoryGetTableName のレスポンス</summary>
        HistoryGetTablenameResponse = CommandID.ResponseBase + CommandID.HistoryGetTablenameRequest,

        /// <summary>GetValue(Optional) のレスポンス</summary>
        GetValueExResponse = CommandID.ResponseBase + CommandID.GetValueExRequest,
        /// <summary>PutValue(Optional) のレスポンス</summary>
        PutValueExResponse = CommandID.ResponseBase + CommandID.PutValueExRequest,
        /// <summary>Execute(Optional) のレスポンス</summary>
        ExecuteExResponse = CommandID.ResponseBase + CommandID.ExecuteExRequest,

        #endregion

        #region イベント

        /// <summary>OnMessageEvent</summary>
        OnMessage = CommandID.EventBase + 1,
        /// <summary>OnChangeItemEvent</summary>
        OnChangeItem = CommandID.EventBase + 2,
        /// <summary>OnChangeStateEvent</summary>
        OnChangeState = CommandID.EventBase + 3,

        #endregion

        #region Global UI Ver4.00 追加

        /// <summary>KeepAlive</summary>
        KeepAlive = CommandID.EventBase + 4
        #endregion
    }

    #endregion

    #region enum ForceChangeType

    /// <summary>
    /// ForceChangeType
    /// </summary>
    public enum ForceChangeType
    {
        /// <summary>None</summary>
        None,
        /// <summary>Read</summary>
        Read,
        /// <summary>Write</summary>
        Write
    }

    #endregion

    #region interface IEventSource


    /// <summary>
    /// IEventSource
    /// </summary>
    public interface IEventSource
    {
        /// <summary>
        /// Controller name
        /// </summary>
        string ControllerName { get; }

        /// <summary>
        /// Item name
        /// </summary>
        string ItemName { get; }
    }

    #endregion

    #region enum ItemType

    /// <summary>
    /// ItemType
    /// </summary>
    public enum ItemType
    {
        /// <summary>Normal</summary>
        Normal,
        /// <summary>Alias</summary>
        Alias,
        /// <summary>Array</summary>
        Array,
    }

    #endregion

    #region enum LinkPropType

    /// <summary>
    /// LinkPropType
    /// </summary>
    public enum LinkPropType
    {
        /// <summary>Value</summary>
        Value,
        /// <summary>ID</summary>
        ID,
        /// <summary>Activation</summary>
        Activation,
        /// <summary>LinkActivation</summary>
        LinkActivation
    }

    #endregion

    #region enum Operator

    /// <summary>
    /// Operator
    /// </summary>
    public enum Operator
    {
        /// <summary>NOP</summary>
        NOP,
        /// <summary>Plus</summary>
        Plus,
        /// <summary>Minus</summary>
        Minus,
        /// <summary>Multiple</summary>
        Multiple,
        /// <summary>Divide</summary>
        Divide,
        /// <summary>MOD</summary>
        MOD,
        /// <summary>AND</summary>
        AND,
        /// <summary>OR</summary>
        OR,
        /// <summary>XOR</summary>
        XOR,
        /// <summary>LeftBitShift</summary>
        LeftBitShift,
        /// <summary>RightBitShift</summary>
        RightBitShift,
        /// <summary>Equal</summary>
        Equal,
        /// <summary>Not Equal</summary>
        NotEqual,
        /// <summary>LessThanEqual</summary>
        LessThanEqual,
        /// <summary>LessThan</summary>
        LessThan,
        /// <summary>GraterThanEqual</summary>
        GraterThanEqual,
        /// <summary>GraterThan</summary>
        GraterThan,
        /// <summary>CAT</summary>
        CAT,
        /// <summary>IDIV</summary>
        IDIV,
        /// <summary>IMP</summary>
        IMP,
        /// <summary>POW</summary>
        POW,
        /// <summary>ABS</summary>
        ABS,
        /// <summary>FIX</summary>
        FIX,
        /// <summary>INT</summary>
        INT,
        /// <summary>NEG</summary>
        NEG,
        /// <summary>NOT</summary>
        NOT,
        /// <summary>RAD2DEG</summary>
        RAD2DEG,
        /// <summary>DEG2RAD</summary>
        DEG2RAD,
        /// <summary>LEN</summary>
        LEN,
        /// <summary>LEFT</summary>
        LEFT,
        /// <summary>RIGHT</summary>
        RIGHT
    }

    #endregion

    #region enum ReadWriteAttribute

    /// <summary>
    /// ReadWriteAttribute
    /// </summary>
    public enum ReadWriteAttribute
    {
        /// <summary>ReadWrite</summary>
        ReadWrite,
        /// <summary>ReadOnly</summary>
        ReadOnly,
        /// <summary>WriteOnly</summary>
        WriteOnly
    }

    #endregion

    #region enum VariantType

    /// <summary>
    /// VariantType
    /// </summary>
    public enum VariantType
    {
        /// <summary>VT_BOOL</summary>
        VT_BOOL,
        /// <summary>VT_I1</summary>
        VT_I1,
        /// <summary>VT_UI1</summary>
        VT_UI1,
        /// <summary>VT_I2</summary>
        VT_I2,
        /// <summary>VT_UI2</summary>
        VT_UI2,
        /// <summary>VT_I4</summary>
        VT_I4,
        /// <summary>VT_UI4</summary>
        VT_UI4,
        /// <summary>VT_R4</summary>
        VT_R4,
        /// <summary>VT_R8</summary>
        VT_R8,
        /// <summary>VT_BSTR</summary>
        VT_BSTR,
        /// <summary>VT_DATE</summary>
        VT_DATE,
        /// <summary>VT_CY</summary>
        VT_CY,
        /// <summary>VT_VARIANT</summary>
        VT_VARIANT
    }

    #endregion
}
