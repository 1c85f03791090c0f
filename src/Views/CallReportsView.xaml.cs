/*
 * Code-behind for the call reports window. The view-model constructor runs InitializeComponent
 * first, then gives the model this view, makes it the DataContext, publishes the "ListView"
 * CollectionViewSource resource through the MVVM Light messenger, and lets the model handle
 * Closing.
 */
using GalaSoft.MvvmLight.Messaging;
using RenbeTor.Helpers;
using RenbeTor.Services;
using System.ComponentModel;
using System.Windows;

namespace RenbeTor.Views
{
    public partial class CallReportsView 
    {
        #region Constructors

        public CallReportsView()
        {
            InitializeComponent();
        }

        public CallReportsView(ViewModels.CallReportsViewModel callReportsViewModel) : this ()
        {
            callReportsViewModel.View = this;
            DataContext = callReportsViewModel;

            Messenger.Default.Send(new ViewCollectionViewSourceMessageToken() { CurrentView = (System.Windows.Data.CollectionViewSource)Resources["ListView"] });

            Closing += new CancelEventHandler(callReportsViewModel.OnWindowClosing);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Positions the window through LocationService once it has loaded.
        /// </summary>
        private void BaseView_Loaded(object sender, RoutedEventArgs e)
        {
            LocationService.SetWindowLocation(this);
        }

        #endregion
    }
}
