namespace RenbeTor.Helpers
{
    /// <summary>
    /// ThreeG call state type
    /// </summary>
    public enum ThreeGCallState
    {
        /// <summary>
        /// Missed call state type
        /// </summary>
        Missed,

        /// <summary>
        /// All call state type
        /// </summary>
        All,

        /// <summary>
        /// Accepted call state type
        /// </summary>
        Accept,

        /// <summary>
        /// Accepted call state from ThreeG type
        /// </summary>
        AcceptGsm,

        /// <summary>
        /// Missed call state from ThreeG type
        /// </summary>
        MissedGsm,

        /// <summary>
        /// Rejected call state type
        /// </summary>
        Reject,

        /// <summary>
        /// Rejected call state from ThreeG type
        /// </summary>
        RejectGsm
    }
}
