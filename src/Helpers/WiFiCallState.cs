namespace RenbeTor.Helpers
{
    /// <summary>
    /// Connection states provided by the phone
    /// </summary>
    public enum WiFiCallState
    {
        /// <summary>
        /// WiFiCallState IDLE
        /// </summary>
        IDLE,

        /// <summary>
        /// WiFiCallState Ringing
        /// </summary>
        Ringing,

        /// <summary>
        /// WiFiCallState Accept
        /// </summary>
        Answer,

        /// <summary>
        /// WiFiCallState Finish
        /// </summary>
        Finish,

        /// <summary>
        /// WiFiCallState Rejected
        /// </summary>
        Rejected,

        /// <summary>
        /// WiFiCallState Out
        /// </summary>
        Out,

        /// <summary>
        /// WiFiCallState OutRejected
        /// </summary>
        OutRejected,

        /// <summary>
        /// WiFiCallState NotResponding
        /// </summary>
        NotResponding
    }
}
