/*
 * Style selector with one settable Style property that can be assigned from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace RenbeTor.Resources.Helper
{
    class DayButtonStyleSelector:StyleSelector
    {
        public Style SpecialStyleMonday
        {
            get;
            set;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Returns the base StyleSelector's choice for this item and container.
            return base.SelectStyle(item, container);
        }
    }
}
