/*
 * On click, queues a dispatcher call that takes the button's Station data context and passes it to
 * BusLineInfo.ShowLocation, which downloads that station's bus location and shows the text in a
 * message box; any other data context is ignored.
 */
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows;
using SuzhouBus;

namespace Microsoft.Phone.Controls.Behavior
{
    public class ShowBusLocationBtnBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Click += new RoutedEventHandler(AssociatedObject_Click);
        }

        void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.Dispatcher.BeginInvoke(() =>
            {
                Station s = btn.DataContext as Station;
                if (s != null)
                {
                    SuzhouBus.BusLineInfo.ShowLocation(s);
                }
            });
        }
    }
}
