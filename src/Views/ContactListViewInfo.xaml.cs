/*
 * Code-behind for a user control that only loads its XAML; it holds no logic.
 */
using System.Windows.Controls;

namespace RenbeTor.Views
{
    public partial class ContactListViewInfo : UserControl
    {
        #region Constructors

        public ContactListViewInfo()
        {
            InitializeComponent();
        }

        #endregion
    }
}
