namespace RenbeTor.Views
{
   /// <summary>
   /// Interaction logic for MessageBoxView.xaml
   /// </summary>
   public partial class MessageBoxView : System.Windows.Window
   {
      /// <summary>
      /// Builds the window from its XAML.
      /// </summary>
      public MessageBoxView()
      {
         this.InitializeComponent();
      }
   }
}
