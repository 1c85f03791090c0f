// Stand-in for Telerik UI for WPF's CalendarButtonContent: Telerik's controls are commercial and
// no package registry serves them. DayButtonStyleSelector only casts an item to this type.
namespace Telerik.Windows.Controls.Calendar
{
    public class CalendarButtonContent
    {
    }
}
