/*
 * Plays the LoadingStoryboard resource only while the control is visible. The storyboard is looked
 * up once after InitializeComponent, then begun when visibility turns on and stopped when it turns
 * off. If the resource is absent, nothing happens.
 */
namespace RenbeTor.Views
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using Path = System.Windows.Shapes.Path;
	using Point = System.Windows.Point;

	public partial class UnlimitedProgressBar2 : UserControl
	{
		Storyboard story;

		public UnlimitedProgressBar2()
		{
			this.InitializeComponent();
			this.story = Resources["LoadingStoryboard"] as Storyboard;
		}

		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (story == null)
			{
				return;
			}

			if ((bool)e.NewValue)
			{
				story.Begin();
			}
			else
			{
				story.Stop();
			}
		}
	}
}
