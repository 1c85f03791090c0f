using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using RenbeTor.Helpers;

namespace RenbeTor.Views
{
    /// <summary>
    /// Дополнителная вьюшка для списка контактов. 
    /// </summary>
    public partial class ContactListView : BaseView
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ContactListView"/> class.
        /// </summary>
        /// <param name="datalayer">The datalayer.</param>
        public ContactListView(IDataLayer datalayer = null)
        {
            // The data layer is optional. When it is null, closing the view saves nothing.
            this.datalayer = datalayer;
            InitializeComponent();
        }
        IDataLayer datalayer;

        /// <summary>
        /// Вызывается, когда [contact list view_ closing].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ContactListView_Closing(object sender, CancelEventArgs e)
        {
            // Changes are saved on every Closing, including one that another handler later
            // cancels.
            if (datalayer != null)
            {
                datalayer.SaveChanges(null);
            }
        }
    }
}
