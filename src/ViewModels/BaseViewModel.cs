/*
 * Gives view models property-change notification, a close command that runs whatever close action
 * is current, and a counted wait cursor. Assigning View points the close action at that view's
 * CloseMe. Nested busy/idle calls show the wait cursor once and clear it only when the outermost
 * call ends.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using RenbeTor.Behavior;
using RenbeTor.Views;
using System.Xml.Serialization;

namespace RenbeTor.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private BaseView view;
        private RelayCommand closeCommand;
        /// <summary>
        /// Net count of OnMouseBusy(true) minus OnMouseBusy(false) calls made on foreground
        /// threads; kept at zero or above.
        /// </summary>
        private int mouseBusyCounter;
        public event PropertyChangedEventHandler PropertyChanged;
        
        [XmlIgnore]
        public BaseView View
        {
            get { return view; }
            set
            {
                if (view != value)
                {
                    view = value;
                    // The close action is rewired on each new view, so CloseCommand closes the
                    // view assigned last; derived classes may override CloseWindowsAction instead.
                    CloseWindowsAction = view.CloseMe;
                    OnPropertyChanged("View");
                }
            }
        }

        [XmlIgnore]
        public virtual Action CloseWindowsAction { get; set; }

        [XmlIgnore]
        public string Caption { get; set; }

        public ICommand CloseCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // instance.
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand(CloseWindowCommand);
                }
                return closeCommand;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void OnMouseBusy(bool busy)
        {
            // ignore background threads
            if (Thread.CurrentThread.IsBackground)
            {
                return;
            }

            // count number of times true/false was requested
            mouseBusyCounter += busy ? +1 : -1;

            // show/hide busy switch
            if (mouseBusyCounter == 1)
            {
                // Only the step from 0 to 1 sets the cursor; a nested second true (count 2) leaves
                // it as it is.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            }
            else if (mouseBusyCounter == 0)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            else if (mouseBusyCounter < 0)
            {
                // An unmatched false would go to -1; resetting to 0 lets the next true show the
                // cursor again (false then true: 0, -1→0, 1, wait cursor).
                mouseBusyCounter = 0;
            }
        }

        private void CloseWindowCommand(object obj)
        {
            // Needs a close action, set through View or an override; invoking a null delegate
            // throws.
            CloseWindowsAction();
        }
    }
}
