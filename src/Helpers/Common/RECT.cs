namespace RenbeTor.Helpers.Common
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Rectangle for taskbar position
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        /// <summary>
        /// Left
        /// </summary>
        public int left;

        /// <summary>
        /// Top
        /// </summary>
        public int top;

        /// <summary>
        /// Right
        /// </summary>
        public int right;

        /// <summary>
        /// Bottom
        /// </summary>
        public int bottom;
    }
}
