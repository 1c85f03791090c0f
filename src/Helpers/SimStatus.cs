namespace RenbeTor.Helpers
{
    /// <summary>
    /// Sim status
    /// </summary>
    public enum SimStatus
    {
        /// <summary>
        /// Sim UnLocked
        /// </summary>
        SimUnlock,

        /// <summary>
        /// Sim locked
        /// </summary>
        SimLock,

        /// <summary>
        /// Sim Missing
        /// </summary>
        SimMissing
    }
}
