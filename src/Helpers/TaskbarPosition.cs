namespace RenbeTor.Helpers
{
    /// <summary>
    /// Taskbar poisition type
    /// </summary>
    public enum TaskbarPosition
    {
        /// <summary>
        /// Unknown position
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Left position
        /// </summary>
        Left,

        /// <summary>
        /// Top position
        /// </summary>
        Top,

        /// <summary>
        /// Right position
        /// </summary>
        Right,

        /// <summary>
        /// Bottom position
        /// </summary>
        Bottom
    }
}
