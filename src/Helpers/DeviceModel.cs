namespace RenbeTor.Helpers
{
    /// <summary>
    /// Device model type
    /// </summary>
    public enum DeviceModel
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// E3531  Device Model type
        /// </summary>
        E3531
    }
}
