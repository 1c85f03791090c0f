namespace RenbeTor.Helpers.Common
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Shell32
    /// </summary>
    public static class Shell32
    {
        /// <summary>
        /// Sends an appbar message to the system.
        /// </summary>
        /// <param name="dwMessage">Appbar message value to send</param>
        /// <param name="pData">Pointer to an APPBARDATA structure
        /// that contains the appbar message-dependent data</param>
        /// <returns>This function returns a message-dependent value
        /// Appbar information is stored in pData</returns>
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern IntPtr SHAppBarMessage(
            ABM dwMessage,
            [In] ref APPBARDATA pData);
    }
}
