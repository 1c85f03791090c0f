/*
 * Shows a small information window that closes when the left mouse button is released over it or
 * when Escape is pressed. On load it sets its height to 70 before LocationService positions it, so
 * the placement uses that height.
 */
using System.Windows;
using System.Windows.Input;
using RenbeTor.Services;

namespace RenbeTor.Views
{
   public partial class ShowInfoView : BaseView
   {
      #region Ctor

      public ShowInfoView()
      {
         this.InitializeComponent();
         this.KeyDown += new KeyEventHandler(this.KeyDownHendler);
      }
      #endregion

      #region Events
      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         this.Height = 70;
         LocationService.SetWindowLocation(this, 0);
      }

      private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         this.Close();
      }

      private void KeyDownHendler(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Escape)
            this.Close();
      }

      #endregion
   }
}
