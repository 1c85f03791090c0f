namespace RenbeTor.Helpers
{
    /// <summary>
    /// Primary state type
    /// </summary>
    public enum PrimaryState
    {
        /// <summary>
        /// All primary state 
        /// </summary>
        All,

        /// <summary>
        /// Incomming primary state  
        /// </summary>
        Incomming,

        /// <summary>
        /// Outgoing primary state 
        /// </summary>
        Outgoing
    }
}
