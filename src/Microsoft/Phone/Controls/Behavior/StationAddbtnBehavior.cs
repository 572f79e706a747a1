/*
 * Attached to a button, this behavior saves the Station bound as the button's DataContext and then
 * collapses the button so it no longer shows.
 */
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using System.Windows.Interactivity;
using System.Windows.Controls;
using SuzhouBus;
using SuzhouBus.DataService;

namespace Microsoft.Phone.Controls.Behavior
{
    public class StationAddbtnBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Click += AssociatedObject_Click;
        }

        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The work is queued on the button's dispatcher and runs after the click handler
            // returns.
            btn.Dispatcher.BeginInvoke(() =>
                {
                    var sta = btn.DataContext as Station;
                    // A null or non-Station DataContext leaves the button visible and saves
                    // nothing.
                    if (sta != null)
                    {
                        sta.Save();
                        btn.Visibility = Visibility.Collapsed;
                    }
                });
        }
    }
}
