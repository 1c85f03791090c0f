namespace RenbeTor.Helpers
{
    /// <summary>
    /// Sim state
    /// </summary>
    public enum SimState
    {
        /// <summary>
        /// Sim state ready
        /// </summary>
        Ready,

        /// <summary>
        /// Sim state locked
        /// </summary>
        SIMLock,

        /// <summary>
        /// Sim state blocked
        /// </summary>
        PUKLock
    }
}
