namespace RenbeTor.Helpers
{
    /// <summary>
    /// Call direction type
    /// </summary>
    public enum CallDirection
    {
        /// <summary>
        /// Incomming direction
        /// </summary>
        Incoming,

        /// <summary>
        /// Outgoing direction
        /// </summary>
        OutGoing
    }
}
