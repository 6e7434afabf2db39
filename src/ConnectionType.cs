namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// ConnectionType
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// OLE DB
        /// </summary>
        OleDB,
        /// <summary>
        /// ODBC
        /// </summary>
        Odbc
    }
}
