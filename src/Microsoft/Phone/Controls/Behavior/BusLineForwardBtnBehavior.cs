/*
 * Makes a button open the bus line detail page. On click it queues work on the dispatcher that
 * stores the button's BusLine data context as the current line and then navigates. A button whose
 * context is not a BusLine does nothing.
 */
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows;
using SuzhouBus;

namespace Microsoft.Phone.Controls.Behavior
{
    public class BusLineForwardBtnBehavior : Behavior<Button>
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
                BusLine busline = btn.DataContext as BusLine;
                if (busline != null)
                {
                    // The BusLineInfo constructor binds to this static value, so it has to be set
                    // before the navigation creates that page.
                    Data.CurrentBusLine = busline;
                    MainPage.Navigate("/BusLineInfo.xaml");  //切换页面
                }
            });
        }
    }
}
