/*
 * Grid that adds two bool dependency properties, GridVisibility and CancelAnimation, both false by
 * default; as dependency properties they can be bound, styled and animated from XAML, while the
 * grid itself does not read them.
 */
using System.Windows;
using System.Windows.Controls;


namespace RenbeTor.Resources.Helper
{
    public class MyGrid : Grid
    {
        public bool GridVisibility { get { return (bool)GetValue(GridVisibilityProperty); } set { SetValue(GridVisibilityProperty, value); } }
        public static readonly DependencyProperty GridVisibilityProperty =
            DependencyProperty.Register("GridVisibility", typeof(bool), typeof(MyGrid), new PropertyMetadata(false));

        public bool CancelAnimation { get { return (bool)GetValue(CancelAnimationProperty); } set { SetValue(CancelAnimationProperty, value); } }
        public static readonly DependencyProperty CancelAnimationProperty =
            DependencyProperty.Register("CancelAnimation", typeof(bool), typeof(MyGrid), new PropertyMetadata(false));
    }
}
