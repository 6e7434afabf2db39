namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// 次元拡張された内部書き込みレスポンスモデルです。
    /// <exclude/>
    /// </summary>
    [CommandID(CommandID.PutValueExResponse)]
    public class PutValueExResponseModel : PutValueResponseModel
    {
    }
}
