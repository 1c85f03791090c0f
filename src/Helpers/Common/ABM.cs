namespace RenbeTor.Helpers.Common
{
    /// <summary>
    /// The ABM enumeration used with the APPBARDATA structure
    /// to interact with the Windows taskbar using the SHAppBarMessage function
    /// </summary>
    public enum ABM : uint
    {
        /// <summary>
        /// Notifies the system to add an appbar in the system's
        /// internal list of appbars
        /// </summary>
        New = 0,

        /// <summary>
        ///  Notifies the system to remove an appbar from the system's
        ///  internal list of appbars
        /// </summary>
        Remove = 1,

        /// <summary>
        /// Sent to check whether the requested position of a Windows taskbar is valid
        /// </summary>
        QueryPos = 2,

        /// <summary>
        /// Sent to propose a specific bounding box for the Windows taskbar
        /// </summary>
        SetPos = 3,

        /// <summary>
        /// Sent to retrieve the state of the taskbar
        /// </summary>
        GetState = 4,

        /// <summary>
        /// Sent to retrieve the the bounding rectangle of the Windows taskbar
        /// </summary>
        GetTaskbarPos = 5,

        /// <summary>
        /// Sent to indicate that an appbar has been brought to the
        /// top in place of another appbar
        /// </summary>
        Activate = 6,

        /// <summary>
        /// Sent to request information about an autohide appbar
        /// </summary>
        GetAutoHideBar = 7,

        /// <summary>
        /// Sent to register or unregister an autohide appbar
        /// </summary>
        SetAutoHideBar = 8,

        /// <summary>
        /// Sent to inform the system that the status of the Windows taskbar has changed
        /// </summary>
        WindowPosChanged = 9,

        /// <summary>
        /// Sent to set the state of the Windows taskbar
        /// </summary>
        SetState = 10
    }
}
