namespace RenbeTor.ViewModels
{
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// Shows the selected local IP and closes the view automatically
    /// </summary>   
    public class ShowInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// IP 
        /// </summary>
        private string ip;

        /// <summary>
        /// Close window automatically after 10 sec is shown
        /// </summary>
        private DispatcherTimer dispatchTimer;

        /// <summary>
        /// Initializes a new instance of the ShowInfoViewModel class
        /// </summary>      
        public ShowInfoViewModel(string ip)
        {
            // The timer starts at construction, so the ten-second countdown begins before the view
            // is shown.
            this.InitTimer();
            this.ip = ip;
        }

        public string SelectedLocalIp
        {
            get
            {
                return this.ip;
            }
        }

        /// <summary>
        /// Initializes timer
        /// </summary>
        private void InitTimer()
        {
            this.dispatchTimer = new DispatcherTimer();
            this.dispatchTimer.Tick += new EventHandler(DispatchTimer);
            this.dispatchTimer.Interval = new TimeSpan(0, 0, 10);
            this.dispatchTimer.Start();
        }

        /// <summary>
        /// Close window when the configured time is passed
        /// </summary>
        /// <param name="sender">Who triggered the event</param>
        /// <param name="e">Parameters of the event</param>
        private void DispatchTimer(object sender, EventArgs e)
        {
            // CloseWindowsAction must be set before the tick, or this throws. Stopping the timer
            // keeps it from firing again.
            this.CloseWindowsAction.Invoke();
            this.dispatchTimer.Stop();
        }
    }
}
