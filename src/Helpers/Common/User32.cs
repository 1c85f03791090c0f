namespace RenbeTor.Helpers.Common
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// User32
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// The FindWindow function retrieves a handle
        /// to the top-level window whose class name and window name match the specified strings.
        /// </summary>
        /// <param name="lpClassName">Class name.</param>
        /// <param name="lpWindowName">Null terminated string represents the window name 
        /// if NULL, all window names match.</param>
        /// <returns>If the function succeeds, the return value is a handle to
        /// the window that has the specified class name and window name.</returns>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
