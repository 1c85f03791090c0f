/*
 * Shows the main window, using the given MainViewModel as its data context.
 */
using RenbeTor.ViewModels;

namespace RenbeTor.Views
{
   public partial class MainView : BaseView
   {
      #region Ctor

      public MainView(MainViewModel mainViewModel)
      {
         this.DataContext = mainViewModel;
         this.InitializeComponent();
      }     
      #endregion
   }
}
