/*
 * Runs the LoadingStoryboard resource only while the control is visible, beginning it when shown
 * and stopping it when hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RenbeTor.Views
{
    /// <summary>
    /// Interaction logic for UnlimitedProgressiveBar.xaml
    /// </summary>
    public partial class UnlimitedProgressiveBar : UserControl 
    {
        private Storyboard story;

        public UnlimitedProgressiveBar()
        {
            InitializeComponent();
            story = Resources["LoadingStoryboard"] as Storyboard;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A missing or non-Storyboard resource leaves story null, and visibility changes then
            // do nothing.
            if (this.story == null) return;

            if ((bool)e.NewValue)
                this.story.Begin();
            else
                this.story.Stop();
        }
    }
}
