namespace RenbeTor.Helpers.Common
{
    /// <summary>
    /// The ABE enumeration indicates the edge of the Windows taskbar
    /// </summary>
    public enum ABE : uint
    {
        /// <summary>
        /// Left taskbar edge
        /// </summary> 
        Left = 0,

        /// <summary>
        /// Top taskbar edge
        /// </summary>
        Top = 1,

        /// <summary>
        /// Right taskbar edge
        /// </summary>
        Right = 2,

        /// <summary>
        /// Bottom taskbar edge
        /// </summary>
        Bottom = 3
    }
}
