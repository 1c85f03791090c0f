namespace RenbeTor.Helpers
{
    /// <summary>
    /// Device state
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// New call event
        /// </summary>
        NewCall,

        /// <summary>
        /// End of state event
        /// </summary>
        EndCall,

        /// <summary>
        /// Answer call event
        /// </summary> 
        AnswerCall,

        /// <summary>
        /// New call event
        /// </summary>
        NewCallFromDongle,

        /// <summary>
        /// End of state event
        /// </summary>
        EndCallFromDongle,

        /// <summary>
        /// Answer call event
        /// </summary> 
        AnswerCallFromDongle,

        /// <summary>
        /// New meassage event
        /// </summary> 
        NewOutgoingMessage,

        /// <summary>
        /// New incomming meassage event
        /// </summary> 
        NewIncommingMessage
    }
}
