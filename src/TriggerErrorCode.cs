namespace CaoSQLExternalTriggerDispatcher {

  /// <summary>
  /// トリガー毎のエラーコード
  /// 0x808901C1 から順に割り当てる
  /// </summary>
  internal enum TriggerErrorCode : uint {
    /// <summary>
    /// 想定外のエラー
    /// </summary>
    UNEXPECTED = 0x808901C1,
    /// <summary>
    /// 致命的なエラー(Start 中止)
    /// </summary>
    FATAL,
    /// <summary>
    /// Start のエラー
    /// </summary>
    START,
    /// <summary>
    /// Trigger の前処理エラー
    /// </summary>
    PRE_ACTION,
    /// <summary>
    /// Retry 処理のエラー
    /// </summary>
    RETRY,
    /// <summary>
    /// Async 処理のエラー
    /// </summary>
    ASYNC,
    /// <summary>
    /// 削除エラー
    /// </summary>
    DELETE,
    /// <summary>
    /// 予約済み
    /// </summary>
    LAST,
    /// <summary>
    /// 自動 DB リカバリ処理初期化エラー
    /// </summary>
    AUTO_DB_RECOVERY_INIT,
    /// <summary>
    /// 自動 DB リカバリ処理エラー
    /// </summary>
    AUTO_DB_RECOVERY,
    /// <summary>
    /// データベース設定リセットエラー
    /// </summary>
    RESET,
  }
}
