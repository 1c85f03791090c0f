/*
 * Sends the chosen action for a customer to an external warehouse program as a posted Windows
 * message, after checking that the program's process is running. The list of available actions is
 * built in the constructor and depends on config.SynchronizedProgram. HandleSendCommand needs
 * SelectedItem and Customer to be set. It records the selected parameter in config, posts it with
 * the customer ID, and maximises the target window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows;
using RenbeTor.Helpers;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RenbeTor.ViewModels;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Helpers.Common;

namespace RenbeTor.Services
{
    public class IntegrationService
    {
        private Settings config;
        public IntegrationObject SelectedItem { get; set; }
        /// <summary>
        /// Each entry pairs a translated label with the integer that HandleSendCommand posts as
        /// lParam.
        /// </summary>
        public List<IntegrationObject> Combo;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindowW(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        private const int SW_MAXIMIZE = 3;
        private const int SW_MINIMIZE = 6;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public PersonViewModel Customer { get; set; }

        /// <summary>
        /// The chained constructor fills Combo first, then the customer is attached.
        /// </summary>
        public IntegrationService(Settings config, PersonViewModel customer) : this(config)
        {
            this.Customer = customer;
        }

        public IntegrationService(Settings config)
        {
            this.config = config;
            this.Combo = new List<IntegrationObject>();
            FillActionsCombo();
        }

        public bool HandleSendCommand(object obj)
        {
            Process[] processlist = null;
            string currentAppName = string.Empty;
            // For WarehousePro the process lookup uses one name, but the warning text shows the
            // second name assigned right after it.
            if (config.SynchronizedProgram == ProgramsForSinchronization.WarehousePro)
            {
                currentAppName = "Telbebex Warehouse";
                processlist = Process.GetProcessesByName(currentAppName);
                currentAppName = "Telbebex WarehousePro";
            }
            else if (config.SynchronizedProgram == ProgramsForSinchronization.WarehouseLight)
            {
                currentAppName = "Telbebex Warehouse Pro Light";
                processlist = Process.GetProcessesByName(currentAppName);
            }

            string message = string.Format("{0} {1} {2}", Translator.GetString("strAppNotStarted1"), currentAppName, Translator.GetString("strAppNotStarted2"));
            // When SynchronizedProgram matches neither branch, no lookup happens and processlist
            // stays null, so the same "not started" warning is shown and false returned.
            if (processlist == null)
            {
                System.Windows.Forms.MessageBox.Show(
                message,
                Translator.GetString("strAttention"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1);
                return false;
            }

            if (processlist.Length > 0)
            {
                IntPtr handle;
                // WarehousePro targets the main window of the first matching process. The light
                // variant finds its window by the title "PhoneServer" instead.
                if (config.SynchronizedProgram == ProgramsForSinchronization.WarehousePro)
                {
                    handle = processlist[0].MainWindowHandle;
                }
                else
                {
                    handle = FindWindowW(null, "PhoneServer");
                }

                // The parameter is saved in config before posting. PostMessage does not wait for
                // the target, and the method returns true whatever the call returns.
                this.config.ActionIndex = this.SelectedItem.Parameter;
                PostMessage(handle, 0xA0F4, this.Customer.ID, this.SelectedItem.Parameter);
                ShowWindow(handle, SW_MAXIMIZE);
                return true;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(
                message,
                Translator.GetString("strAttention"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1);
                return false;
            }
        }

        /// <summary>
        /// WarehousePro gets six actions and any other setting gets two. The order of Add calls is
        /// the order shown in the combo.
        /// </summary>
        private void FillActionsCombo()
        {
            if (this.config.SynchronizedProgram == ProgramsForSinchronization.WarehousePro)
            {
                this.Combo.Add(new IntegrationObject(Translator.GetString("strSale"), 2));
                this.Combo.Add(new IntegrationObject(Translator.GetString("strWriteOff"), 11));
                this.Combo.Add(new IntegrationObject(Translator.GetString("strOffer"), 13));
                this.Combo.Add(new IntegrationObject(Translator.GetString("strConsign"), 15));
                this.Combo.Add(new IntegrationObject(Translator.GetString("strOrder"), 19));
                this.Combo.Add(new IntegrationObject(Translator.GetString("strPI"), 14));
            }
            else
            {
                this.Combo.Add(new IntegrationObject(Translator.GetString("strOrderSale"), 2));
                this.Combo.Add(new IntegrationObject(Translator.GetString("strReservation"), 36));
            }
        }
    }
}
