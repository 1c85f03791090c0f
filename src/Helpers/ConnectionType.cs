namespace RenbeTor.Helpers
{
    /// <summary>
    /// Connection type
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// ThreeG connection
        /// </summary>
        ThreeGModem,

        /// <summary>
        /// WiFi connection
        /// </summary>
        WiFi
    }
}
