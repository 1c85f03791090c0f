/*
 * Code-behind of the incoming call window. It keeps the Settings it receives and, on Loaded, sets
 * the window height from the synchronized program setting and then places the window through
 * LocationService.
 */
using System.Windows;
using System.Windows.Controls;
using RenbeTor.Services;

namespace RenbeTor.Views
{
    /// <summary>
    /// Interaction logic for IncommingCallView.xaml
    /// </summary>
    public partial class IncommingCallView : BaseView
    {
        private Settings config;

        public IncommingCallView(Settings config = null)
        {
            this.config = config;
            InitializeComponent();
        }

        private void BaseView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded reads config, so callers must pass a Settings instance even though the
            // parameter defaults to null. The Others option gets the shorter height.
            if (config.SynchronizedProgram == RenbeTor.Helpers.ProgramsForSinchronization.Others)
            {
                Height = 472;
            }
            else 
            {
                Height = 526;
            }
            LocationService.SetWindowLocation(this);
        }
    }
}
