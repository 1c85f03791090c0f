using System;
using System.Windows.Threading;
using RenbeTor.ViewModels;

namespace RenbeTor.Services
{
    /// <summary>
    /// Mean the service to blink the icons
    /// </summary>
    public class BlinkingIconService:BaseViewModel
    {
        
        /// <summary>
        /// Flips on each tick, so IconState alternates between 1 and 2.
        /// </summary>
        private bool flag;
        
        /// <summary>
        /// Gets or sets the state of the icon.
        /// </summary>
        /// <value>
        /// The state of the icon.
        /// </value>
        public int IconState { get; set; }

        private DispatcherTimer blinkTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlinkingIconService"/> class.
        /// </summary>
        public BlinkingIconService()
        {
            blinkTimer = new DispatcherTimer();
        }

        /// <summary>
        /// Начинает моргание отмеченной иконки.
        /// </summary>
        public void StartBlinking()
        {
            // This guard stops repeated calls from attaching ChangingIcon more than once, which
            // would run it several times per tick.
            if (!(blinkTimer.IsEnabled))
            {
                // Half a second per tick gives one full two-state cycle per second.
                blinkTimer.Interval = TimeSpan.FromSeconds(0.5);
                blinkTimer.Tick += ChangingIcon;
                blinkTimer.Start();
            }
        }

        /// <summary>
        /// Stops the blinking.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void StopBlinking(object sender, EventArgs e)
        {
            StopBlinking();
        }

        private void ChangingIcon(object sender, EventArgs e)
        {
            if (!flag)
            {
                flag = true;
                IconState = 1;
                OnPropertyChanged("IconState");
            }
            else
            {
                flag = false;
                IconState = 2;
                OnPropertyChanged("IconState");
            }
        }

        /// <summary>
        /// Detaching the handler lets the next StartBlinking attach it exactly once. State 0 means
        /// not blinking.
        /// </summary>
        internal void StopBlinking()
        {
            blinkTimer.Stop();
            blinkTimer.Tick -= ChangingIcon;
            IconState = 0;
            OnPropertyChanged("IconState");
        }
    }
}
