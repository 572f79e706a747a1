/*
 * Shows one station's arrival info on the line detail page and queries how many stops away the
 * next bus is. On load it sets the border highlight from the station's ComingTime, and when built
 * with auto-load it also starts a query. A double tap, or the page's refresh with auto-load on,
 * queries again. The response sets the text and border: -1 and -2 get fixed texts, an integer is
 * shown as a stop count, and anything else gives a retry prompt. The highlight color depends on
 * the theme.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using Microsoft.Xna.Framework.Media;
using System.Windows.Interactivity;

namespace SuzhouBus
{
    public partial class borderListBoxControl : UserControl
    {
        /// <summary>
        /// These brushes are static, so every instance shares the same brush objects.
        /// </summary>
        private static SolidColorBrush purpleBrush = new SolidColorBrush(Colors.Purple);
        private static SolidColorBrush yellowBrush = new SolidColorBrush(Colors.Yellow);
        private static SolidColorBrush transparentBrush = new SolidColorBrush(Colors.Transparent);
        /// <summary>
        /// The theme is read once, when the type is first used, so a later theme change does not
        /// alter these colors in the running process.
        /// </summary>
        static bool isLight = App.IsLightTheme();

        /// <summary>
        /// Both Loaded handlers run on every Loaded event, which fires again if the control
        /// re-enters the visual tree.
        /// </summary>
        public borderListBoxControl(bool autoLoad)
        {
            InitializeComponent();
            if (autoLoad)
            {
                this.Loaded += new RoutedEventHandler(borderListBoxControl_Loaded);
            }
            this.Loaded += (_s, e) =>
            {
                Station s = this.DataContext as Station;

                Dispatcher.BeginInvoke(() =>
                {

                    // A ComingTime longer than 5 characters highlights the border, while null,
                    // empty or shorter values clear it; e.g. a 5-character value is not
                    // highlighted.
                    if (!string.IsNullOrEmpty(s.ComingTime) && s.ComingTime.Length > 5)
                    {
                        if (isLight)       //浅色主题
                        {
                            borderListBox.BorderBrush = purpleBrush;
                        }
                        else              //深色主题
                        {
                            borderListBox.BorderBrush = yellowBrush;
                        }
                    }
                    else
                    {
                        borderListBox.BorderBrush = transparentBrush;
                    }
                });
            };
        }

        void borderListBoxControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                LoadStationInfo();
            });
        }

        public static void ShowLocation(Station s)
        {

        }

        /// <summary>
        /// Puts back the double-tap prompt before a fresh query.
        /// </summary>
        public void ClearStationNum()
        {
            stationNum.Text = "双击查询";
        }
        
        /// <summary>
        /// DataContext must be a Station. The 路 is stripped from the line number, e.g. 5路 becomes
        /// 5, and the request uses a 20-second timeout.
        /// </summary>
        public void LoadStationInfo()
        {
            Station s = this.DataContext as Station;
            string DownloadUrl = string.Format("http://transit-proxy.example/bus.php?a=sl&line={0}&no={1}&td={2}", s.Number.Replace("路", ""), s.SId, DateTime.Now.Ticks);

            HttpHelper.DownloadStringAsync(
            new Uri(DownloadUrl, UriKind.Absolute)
            , (_s, _e) =>
            {
                if (_e.Result == "-1")      //即将入站
                {
                    stationNum.Text = "即将入站";
                    if (isLight)       //浅色主题
                    {
                        borderListBox.BorderBrush = purpleBrush;
                    }
                    else              //深色主题
                    {
                        borderListBox.BorderBrush = yellowBrush;
                    }
                }
                else if (_e.Result == "-2")      //没有到站数
                {
                    stationNum.Text = "没有到站数";
                    borderListBox.BorderBrush = transparentBrush;
                }
                else
                {
                    int num;
                    // Example: "3" shows as 3站, while "abc" fails to parse and shows the retry
                    // prompt.
                    if (int.TryParse(_e.Result, out num))
                    {
                        stationNum.Text = _e.Result + "站";
                    }
                    else
                    {
                        stationNum.Text = "查询失败，双击重试";
                    }
                    borderListBox.BorderBrush = transparentBrush;

                }
            }
            , 20
            , error: () =>
            {
                // Runs when the download times out or reports an error.
                stationNum.Text = "查询失败，双击重试";
            }
            , success: () =>
            {
            });
        }

        /// <summary>
        /// A double tap reruns the query whether or not auto-load is on.
        /// </summary>
        private void LayoutRoot_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.LoadStationInfo();
        }
    }
}
