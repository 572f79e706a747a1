/*
 * Settings page whose toggle switch mirrors SettingsHelper.AutoLoadStation, a string setting read
 * as on when it equals "true" ignoring case. Each click relabels the switch and stores the new
 * state as bool.ToString gives it, "True" or "False".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace SuzhouBus
{
    public partial class Setting : PhoneApplicationPage
    {
        public Setting()
        {
            InitializeComponent();

            tswitch.IsChecked = SettingsHelper.AutoLoadStation.ToLower() == "true";
            ChangeStatus();
        }

        private void ChangeStatus() {
            tswitch.Content = (tswitch.IsChecked == true ? "加载" : "不加载");
        }

        private void ToggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            ChangeStatus();
            SettingsHelper.AutoLoadStation = tswitch.IsChecked.Value.ToString();
        }
    }
}
