namespace RenbeTor.Helpers
{
    /// <summary>
    /// Database type
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// MS Access DataBase
        /// </summary>
        MSAccess,

        /// <summary>
        /// MS SQl Server DataBase
        /// </summary>
        MSSqlServer
    }
}
