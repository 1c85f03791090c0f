/*
 * Places a window in a corner of the desktop work area next to the taskbar, using size as an extra
 * horizontal offset.
 */
using System.Windows;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;

namespace RenbeTor.Services
{
    public static class LocationService
    {
        public static void SetWindowLocation(Window target, double size = 0)
        {
            WindowsTaskbar taskbar = new WindowsTaskbar();

            Rect workingArea = SystemParameters.WorkArea;

            // A left taskbar puts the window just right of it, and every other position aligns it
            // to the right edge. For example, with width 1920, window width 300 and size 330, Left
            // = 1920 - 300 - 330 = 1290.
            switch (taskbar.Position)
            {
                case TaskbarPosition.Left:
                    target.Top = (workingArea.Height) - target.Height;
                    target.Left = (taskbar.Size.Width) + size;
                    break;
                case TaskbarPosition.Top:
                    // With the taskbar at the top, the window sits directly below it instead of at
                    // the bottom.
                    target.Top = taskbar.Size.Height;
                    target.Left = (workingArea.Width) - target.Width - size;
                    break;
                case TaskbarPosition.Right:
                    target.Top = (workingArea.Height) - target.Height;
                    target.Left = (workingArea.Width) - target.Width - size;
                    break;
                case TaskbarPosition.Bottom:
                    target.Top = workingArea.Height - target.Height;
                    target.Left = workingArea.Width - target.Width - size;
                    break;
                default:
                    target.Top = (workingArea.Height) - target.Height;
                    target.Left = (workingArea.Width) - target.Width - size;
                    break;
            }
        }
    }
}
