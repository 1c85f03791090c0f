namespace RenbeTor.Helpers
{
    /// <summary>
    /// Pin status
    /// </summary>
    public enum PinStatus
    {
        /// <summary>
        /// Pin OK
        /// </summary>
        PinOK,

        /// <summary>
        /// Wrong pin code
        /// </summary>
        WrongPin,

        /// <summary>
        /// Pin blocked
        /// </summary>
        PinBlocked
    }
}
