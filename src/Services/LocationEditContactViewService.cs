/*
 * Places a WPF window next to the contact list or call reports window when that one is in the
 * foreground, and otherwise where the incoming call view would sit. The foreground window's title
 * comes from user32 and is compared with the titles of temporary view instances. The chosen view's
 * design size, plus the taskbar's edge and size from one shared WindowsTaskbar, then set the
 * target's Top and Left.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Views;
using RenbeTor.ViewModels;

namespace RenbeTor.Services
{
    public static class LocationEditContactViewService
    {
        /// <summary>
        ///  window wich has the cursor
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// window title
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        private static WindowsTaskbar taskBar = new WindowsTaskbar();
        /// <summary>
        ///get title of window wich has the cursor
        /// </summary>
        private static string GetActiveWindowTitle()
        {
            IntPtr handle = IntPtr.Zero;
            StringBuilder Buff = new StringBuilder(256);
            handle = GetForegroundWindow();

            // GetWindowText returns the copied length, so a missing title gives null. Titles
            // longer than the 256-character buffer come back cut short.
            if (GetWindowText(handle, Buff, 256) > 0)
            {
                return Buff.ToString();
            }
            return null;
        }

        /// <summary>
        /// set window location in active screen
        /// </summary>
        public static void SetWindowLocation(Window window)
        {
            // These views are created only to read their Title and design size, and closed again.
            ContactListView contactListView = new ContactListView(null);
            CallReportsView callReportsView = new CallReportsView();
            IncommingCallView incommingCallView = new IncommingCallView(null);
            string activeWindow = GetActiveWindowTitle();

            if (contactListView.Title.Equals(activeWindow))
            {
               // When Flag is set, the window is moved a further 330 units away from the side it
               // is anchored to.
               if(IncommingCallViewModel.Flag)
                    SetLoc(window, contactListView.Width, contactListView.Height, 330);
                else
                   SetLoc(window, contactListView.Width, contactListView.Height);
            }
            else if (callReportsView.Title.Equals(activeWindow))
            {
                SetLoc(window, callReportsView.Width, callReportsView.Height);
            } 
            else
            {
                // A zero view width makes SetLoc drop the target's width from its centring term,
                // and the incoming call view's width is passed as the extra offset instead.
                SetLoc(window, 0, incommingCallView.Height, incommingCallView.Width);
            }

            contactListView.Close();
            callReportsView.Close();
            incommingCallView.Close();
        }

        ///<summary>
        ///set location of window
        ///</summary>
        private static void SetLoc(Window target, double viewWidth, double viewHeight, double size = 0)
        {
            // Centres the target on where a view of the given size would sit in the corner by the
            // taskbar. For example, with the taskbar at the bottom, a 1920×1040 work area, a
            // 300×200 target and an 800×600 view: Top = 1040 − 600 + (600 − 200)/2 = 640, and Left
            // = 1920 − 300 − (800 − 300)/2 = 1370.
            var screenSize = SystemParameters.WorkArea;
            var resizeWidth = target.Width;

            if (viewWidth == 0) resizeWidth = 0;

            switch (taskBar.Position)
            {
                case Helpers.TaskbarPosition.Left:
                    target.Top = screenSize.Height - target.Height + (-viewHeight + target.Height) / 2;
                    target.Left = taskBar.Size.Width + (viewWidth - resizeWidth) / 2 + size;
                    break;
                case Helpers.TaskbarPosition.Top:
                    target.Top = taskBar.Size.Height + (viewHeight - target.Height) / 2;
                    target.Left = screenSize.Width - target.Width - (viewWidth - resizeWidth) / 2 - size;
                    break;
                case Helpers.TaskbarPosition.Right:
                    target.Top = screenSize.Height - target.Height + (-viewHeight + target.Height) / 2;
                    target.Left = screenSize.Width - target.Width - (viewWidth - resizeWidth) / 2 - size;
                    break;
                case Helpers.TaskbarPosition.Bottom:
                    target.Top = screenSize.Height - viewHeight + (viewHeight - target.Height) / 2;
                    target.Left = screenSize.Width - target.Width - (viewWidth - resizeWidth) / 2 - size;
                    break;
                default:
                    target.Top = screenSize.Height - target.Height;
                    target.Left = screenSize.Width - resizeWidth - size;
                    break;
            }
        }
    }
}
