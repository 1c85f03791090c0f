namespace RenbeTor.Helpers.Common
{
    using System;

    /// <summary>
    /// Appbar data
    /// </summary>
    public struct APPBARDATA
    {
        /// <summary>
        /// The size of the structure, in bytes
        /// </summary>
        public uint cbSize;

        /// <summary>
        /// The handle to the window  
        /// </summary>
        public IntPtr hWnd;

        /// <summary>
        /// An application - defined message identifier.
        /// TBN_FULLSCREENAPP
        /// </summary>
        public uint uCallbackMessage;

        /// <summary>
        /// Taskbar edge
        /// </summary>
        public ABE uEdge;

        /// <summary>
        /// Bounding rectangle of the taskbar
        /// </summary>
        public RECT rc;

        /// <summary>
        /// The application - defined message-specific parameter.
        /// TBN_FULLSCREENAPP with the appbar's current state: TRUE if there is some visible window
        /// on the appbar's monitor, FALSE if there is not.
        /// </summary>
        public int lParam;
    }
}
