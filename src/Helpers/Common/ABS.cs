namespace RenbeTor.Helpers.Common
{
    /// <summary>
    /// Auto hide taskbar constants
    /// </summary>
    public static class ABS
    {
        /// <summary>
        /// The taskbar should be hidden under ordinary circumstances
        /// </summary>
        public const int Autohide = 0x0000001;

        /// <summary>
        /// The taskbar should always remain topmost
        /// </summary>
        public const int AlwaysOnTop = 0x0000002;
    }
}
