namespace RenbeTor.Helpers.Common
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defines a Windows taskbar.
    /// </summary>
    public sealed class WindowsTaskbar
    {
        /// <summary>
        /// A <see cref="T:System.String"/> that specifies the class taskbar.
        /// </summary>
        private const string ClassName = "Shell_TrayWnd";

        /// <summary>
        /// Gets a <see cref="T:System.Drawing.Rectangle"/> defining the taskbars bounds.
        /// </summary>
        public Rectangle Bounds { get; private set; }

        /// <summary>
        /// Gets a <see cref="TaskbarPosition"/> defining the taskbars position.
        /// </summary>
        public TaskbarPosition Position { get; private set; }

        /// <summary>
        /// Gets a <see cref="T:System.Drawing.Point"/> defining the taskbars position on the screen.
        /// </summary>
        public Point Location
        {
            get { return this.Bounds.Location; }
        }

        /// <summary>
        /// Gets a <see cref="T:System.Drawing.Size"/> defining the taskbars size.
        /// </summary>
        public Size Size
        {
            get { return this.Bounds.Size; }
        }

        /// <summary>
        /// Gets a <see cref="T:System.Boolean"/> value indicating whether the taskbar is always on top of other windows.
        /// </summary>
        public bool AlwaysOnTop { get; private set; }

        /// <summary>
        /// Gets a <see cref="T:System.Boolean"/> value indicating whether the taskbar automatically hides when not in use.
        /// </summary>
        public bool AutoHide { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsTaskbar"/> class.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">The taskbar position could not be retrieved.</exception>
        public WindowsTaskbar()
        {
            // FindWindow locates the taskbar by its window class. The handle goes into APPBARDATA
            // for both shell queries below.
            IntPtr taskbarHandle = User32.FindWindow(ClassName, null);

            APPBARDATA data = new APPBARDATA();
            // SHAppBarMessage requires cbSize to hold the structure size before the call.
            data.cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA));
            data.hWnd = taskbarHandle;

            IntPtr result = Shell32.SHAppBarMessage(ABM.GetTaskbarPos, ref data);

            // GetTaskbarPos returns zero on failure. In that case none of the out fields can be
            // used.
            if (result == IntPtr.Zero)
            {
                throw new InvalidOperationException();
            }

            // The cast keeps the edge code's numeric value, so TaskbarPosition values must line up
            // with the shell's edge codes.
            this.Position = (TaskbarPosition)data.uEdge;
            // The RECT holds edges rather than a width and height, hence FromLTRB.
            this.Bounds = Rectangle.FromLTRB(data.rc.left, data.rc.top, data.rc.right, data.rc.bottom);

            // cbSize is set again before reusing the same structure for the second query.
            data.cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA));
            result = Shell32.SHAppBarMessage(ABM.GetState, ref data);
            int state = result.ToInt32();
            // GetState returns bit flags: 0x1 is auto-hide and 0x2 is always-on-top, and both can
            // be set at once.
            this.AlwaysOnTop = (state & 0x2) == 0x2;
            this.AutoHide = (state & 0x1) == 0x1;
        }
    }
}
