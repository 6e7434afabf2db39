namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// CommandType
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Snapshot
        /// </summary>
        Snapshot,
        /// <summary>
        /// Start
        /// </summary>
        Start,
        /// <summary>
        /// Stop
        /// </summary>
        Stop
    }
}
