namespace RenbeTor.Helpers
{
    /// <summary>
    /// Json call state type
    /// </summary>
    public enum JsonCallState
    {
        /// <summary>
        /// New call
        /// </summary>
        Call,

        /// <summary>
        /// Rejected call
        /// </summary>
        Reject,

        /// <summary>
        /// Answer call
        /// </summary>
        Answer
    }
}
