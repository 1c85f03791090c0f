namespace RenbeTor.Helpers
{
    /// <summary>
    /// Port type
    /// </summary>
    public enum PortType
    {
        /// <summary>
        /// Unknown type
        /// </summary>
        Unknown,

        /// <summary>
        /// Command port
        /// </summary>
        Command,

        /// <summary>
        /// Voice port
        /// </summary>
        Voice
    }
}
