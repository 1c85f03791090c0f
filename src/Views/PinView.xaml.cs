/*
 * Hosts the PIN window and, once it has loaded, places it on screen through LocationService with
 * an argument of 0.
 */
using RenbeTor.Services;

namespace RenbeTor.Views
{
   public partial class PinView : BaseView
   {
      #region Ctor

      public PinView()
      {
         this.InitializeComponent();
      }

      #endregion

      #region Base Properties
      private void BaseView_Loaded(object sender, System.Windows.RoutedEventArgs e)
      {
         LocationService.SetWindowLocation(this, 0);
      }
      #endregion
   }
}
