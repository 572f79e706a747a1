/*
 * Drives the app's main pivot page, with Util switching the system-tray progress indicator on and
 * off around slower work. MainPage runs a search tab, a saved-lines tab and a saved-stations tab.
 * A search sends the typed line number to an HTTP service, parses the '|'-separated reply into
 * BusLine objects and binds them to the result list; tapping one stores it in Data.CurrentBusLine
 * and opens BusLineInfo.xaml. Switching tabs rebuilds the application bar from buttons made once
 * by InitAppBtn and reloads that tab's list from BusLineService or StationService after a short
 * timer. The constructor records the page in a static field so Navigate can be called without an
 * instance.
 */
namespace SuzhouBus
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Xna.Framework.Media;
    using System.IO.IsolatedStorage;
    using SuzhouBus.DataService;
    public class Util
    {
        /// <summary>
        /// Each call installs a new indicator with the given text, visible and indeterminate (no
        /// percentage), replacing whatever indicator the tray had.
        /// </summary>
        public static void ShowLoadingSystemTray(string msg = "正在查询,请稍后...")
        {
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator = new Microsoft.Phone.Shell.ProgressIndicator();
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.Text = msg;
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsVisible = true;
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsIndeterminate = true;//显示加载状态
        }

        /// <summary>
        /// Hides progress by installing a fresh blank indicator rather than editing the current
        /// one, so it works even when none was shown.
        /// </summary>
        public static void HideSystemTray() {
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator = new Microsoft.Phone.Shell.ProgressIndicator();
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.Text = "";
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsVisible = false;
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsIndeterminate = false;
        }
    }
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Initialized once, before MainPage is first used, from the bundled /buslines.txt through
        /// ResourceStreamHelper and split on '|' (text "a|b" gives two entries); these are the
        /// autocomplete suggestions for the line-number box.
        /// </summary>
        static String[] busLineNumbers = ResourceStreamHelper.ReadFileText("/buslines.txt").Split('|');
        /// <summary>
        /// Set in the constructor from named XAML elements before any handler that reads them is
        /// attached.
        /// </summary>
        private AutoCompleteBox _txtBusNum;
        private ListBox _buslineListbox;
        private Pivot _mainPivot;



        #region apppBar桉树 
        /// <summary>
        /// Built once by InitAppBtn and moved in and out of ApplicationBar.Buttons as the pivot tab
        /// changes; at most two are on the bar at a time.
        /// </summary>
        private ApplicationBarIconButton aboutBtn;
        private ApplicationBarIconButton selectBtnLine;
        private ApplicationBarIconButton deleteLineBtn;

        private ApplicationBarIconButton selectStationBtn;
        private ApplicationBarIconButton deleteStationBtn;

        private ApplicationBarIconButton settingBtn;
        #endregion
        /// <summary>
        /// Creates every application-bar button and attaches its click handler; the constructor
        /// calls it so these fields are filled for _mainPivot_SelectionChanged.
        /// </summary>
        public void InitAppBtn()
        {
            aboutBtn = new ApplicationBarIconButton(new Uri("/icons/ApplicationBar.Select.png", UriKind.Relative));
            aboutBtn.Text = "版本信息";
            // Shows the fixed version text as one message box, its lines joined with newlines.
            aboutBtn.Click += (s, e) =>  {
                String[] vers = new String[]{
                    "感谢使用本软件",
                    "前版本1.2",
                    "----------------------------------",
                    "通过此软件您可获得苏州地区",
                    "即时的公交车辆当前位置信息",
                    "方便您上下班赶公交车...",
                    "万恶的干将路",
                    "天杀的十全街...",
                    "----------------------------------",
                    "此版为简单测试版,功能简陋",
                    "各位在使用过程中如遇到问题",
                    "希望踊跃反馈，我将及时修正",
                    "新版正在构建中...",
                    "----------------------------------",
                    "作者：示例作者 QQ:10000000",
                    "新浪微博:example_author",
                    
                
                };
                MessageBox.Show(String.Join("\n",vers), "版本信息", MessageBoxButton.OK);
            };

            selectBtnLine =  new ApplicationBarIconButton(new Uri("/icons/ApplicationBar.Select.png", UriKind.Relative));
            selectBtnLine.Text = "选择";
            selectBtnLine.Click += (s, e) =>
            {
                // Toggles multi-select on the saved-lines list; deleteLineBtn_Click acts on
                // whatever is selected in that mode.
                LineMsList.IsSelectionEnabled = !LineMsList.IsSelectionEnabled;
            };



            selectStationBtn = new ApplicationBarIconButton(new Uri("/icons/ApplicationBar.Select.png", UriKind.Relative));
            selectStationBtn.Text = "选择";
            selectStationBtn.Click += (s, e) =>
            {
                // Same toggle for the saved-stations list, used by deleteStationBtn_Click.
                StationMsList.IsSelectionEnabled = !StationMsList.IsSelectionEnabled;
            };


            deleteLineBtn = new ApplicationBarIconButton(new Uri("/icons/ApplicationBar.Delete.png", UriKind.Relative));
            deleteLineBtn.Text = "删除";
            deleteLineBtn.Click += new EventHandler(deleteLineBtn_Click);


            deleteStationBtn = new ApplicationBarIconButton(new Uri("/icons/ApplicationBar.Delete.png", UriKind.Relative));
            deleteStationBtn.Text = "删除";
            deleteStationBtn.Click += new EventHandler(deleteStationBtn_Click);

            settingBtn = new ApplicationBarIconButton(new Uri("/icons/appbar.feature.settings.rest.png", UriKind.Relative));
            settingBtn.Text = "设置";
            settingBtn.Click += new EventHandler(settingBtn_Click);
        }

        private void settingBtn_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Setting.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Deletes every selected station through StationService, then rebinds the list to a fresh
        /// GetAll so it shows what is left in storage; the indicator is shown and hidden inside the
        /// same dispatcher callback.
        /// </summary>
        private void deleteStationBtn_Click(object sender, EventArgs e)
        {
            StationMsList.Dispatcher.BeginInvoke(() => {
                Util.ShowLoadingSystemTray("正在删除，请稍候...");
                // The list is rebound only after this loop, so all of SelectedItems is read before
                // its source is replaced.
                foreach (var item in StationMsList.SelectedItems)
                {
                    StationService.Delete(item as Station);
                }
                StationMsList.ItemsSource = StationService.GetAll();
                Util.HideSystemTray();
            });

        }
        /// <summary>
        /// Same flow as deleteStationBtn_Click, for the saved-lines list and BusLineService.
        /// </summary>
        void deleteLineBtn_Click(object sender, EventArgs e)
        {
            LineMsList.Dispatcher.BeginInvoke(() => {
                Util.ShowLoadingSystemTray("正在删除，请稍候...");
                foreach (var item in LineMsList.SelectedItems)
                {
                    BusLineService.Delete(item as BusLine);
                }
                LineMsList.ItemsSource = BusLineService.GetAll();
                Util.HideSystemTray();
            });

        }


        //分隔页面触发
        private void _mainPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Start from a hidden, empty, default-mode bar; each tab branch then adds its two
            // buttons and shows it, and any index other than 0, 1 or 2 leaves the bar hidden.
            ApplicationBar.IsVisible = false;
            ApplicationBar.Buttons.Clear();
            ApplicationBar.Mode = ApplicationBarMode.Default;
            if (_mainPivot.SelectedIndex == 0) {
                // The search tab gets a minimized bar holding only the settings and version-info
                // buttons.
                ApplicationBar.Mode = ApplicationBarMode.Minimized;
                ApplicationBar.Buttons.Add(settingBtn);
                ApplicationBar.Buttons.Add(aboutBtn);
                ApplicationBar.IsVisible = true;
            }

            if (_mainPivot.SelectedIndex == 1)
            {
                ApplicationBar.Buttons.Add(selectBtnLine);
                ApplicationBar.Buttons.Add(deleteLineBtn);
                ApplicationBar.IsVisible = true;


                // The load runs on a one-shot 100 ms DispatcherTimer started after the indicator
                // is shown, giving the UI thread a chance to draw it before GetAll runs; stopping
                // inside Tick keeps the timer from repeating.
                LineMsList.Dispatcher.BeginInvoke(() =>
                {
                    Util.ShowLoadingSystemTray("正在查询,请稍后...");
                    System.Windows.Threading.DispatcherTimer tick = new System.Windows.Threading.DispatcherTimer();
                    tick.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tick.Tick += (_sender, _e) =>
                    {
                        tick.Stop();
                        LineMsList.ItemsSource = BusLineService.GetAll();
                        Util.HideSystemTray();
                    };
                    tick.Start();
                });
            } else if (_mainPivot.SelectedIndex == 2) {
                ApplicationBar.Buttons.Add(selectStationBtn);
                ApplicationBar.Buttons.Add(deleteStationBtn);
                ApplicationBar.IsVisible = true;

                // Stations tab: the same deferred load as the lines tab, using StationService.
                StationMsList.Dispatcher.BeginInvoke(() =>
                {
                    Util.ShowLoadingSystemTray("正在查询,请稍后...");
                    System.Windows.Threading.DispatcherTimer tick = new System.Windows.Threading.DispatcherTimer();
                    tick.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tick.Tick += (_sender, _e) =>
                    {
                        tick.Stop();
                        StationMsList.ItemsSource = StationService.GetAll();
                        Util.HideSystemTray();
                    };
                    tick.Start();
                });
            }
        }
        /// <summary>
        /// Holds the most recently constructed MainPage; Navigate does nothing while it is null.
        /// </summary>
        private static PhoneApplicationPage phonePage = null;

        /// <summary>
        /// Navigates through the stored page's NavigationService to a relative page URI such as
        /// "/Setting.xaml", so code without a page reference can change pages.
        /// </summary>
        public static void Navigate(String page)
        {
            if (phonePage != null)
            {
                phonePage.NavigationService.Navigate(new Uri(page, UriKind.Relative));
            }
        }
        // Constructor
        public MainPage()
        {
            InitializeComponent();

            _txtBusNum = this.FindByName<AutoCompleteBox>("txtBusNum");

            this._mainPivot = this.FindByName<Pivot>("mainPivot");
            this._mainPivot.SelectionChanged += new SelectionChangedEventHandler(_mainPivot_SelectionChanged);
            this._buslineListbox = this.FindByName<ListBox>("buslineListbox");
            _txtBusNum.ItemsSource = busLineNumbers;
            // Single selection makes SelectedItem the one tapped line that
            // _buslineListbox_SelectionChanged reads.
            this._buslineListbox.SelectionMode = SelectionMode.Single;
            this._buslineListbox.SelectionChanged += new SelectionChangedEventHandler(_buslineListbox_SelectionChanged);

            InitAppBtn();
            //保存当前
            phonePage = this;
        }
        /// <summary>
        /// 选择线路后数据操作
        /// </summary>

        void _buslineListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the selection on a one-shot 100 ms timer rather than immediately. Clearing
            // SelectedItem lets the same line be tapped again; the clearing raises this handler
            // once more, but that timer finds null and does nothing. The chosen line reaches
            // BusLineInfo.xaml through Data.CurrentBusLine.
            System.Windows.Threading.DispatcherTimer tick = new System.Windows.Threading.DispatcherTimer();
            tick.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tick.Tick += (_sender, _e) =>
            {
                tick.Stop();
                var lb = sender as ListBox;
                BusLine tmp = lb.SelectedItem as BusLine;
                if (tmp != null)
                {
                    lb.SelectedItem = null;
                    Data.CurrentBusLine = tmp;
                    this.NavigationService.Navigate(new Uri("/BusLineInfo.xaml", UriKind.Relative));
                }
            };
            tick.Start();
        }

        /// <summary>
        /// 忽略无法识别的按键
        /// </summary>

        void _txtBusNum_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys the platform reports as Key.Unknown are marked handled so the box does not
            // process them.
            if (e.Key == Key.Unknown)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 搜索线路
        /// </summary>
        IList<BusLine> savedBusLines;
        /// <summary>
        /// Queries the service for the typed line number; the td parameter is the current tick
        /// count, so every request URL differs.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.Dispatcher.BeginInvoke(() =>
            {
                var url = String.Format("http://bus-query.example/bus.php?a=bn&no={0}&td={1}", txtBusNum.Text, DateTime.Now.Ticks);
                HttpHelper.DownloadStringAsync(new Uri(url, UriKind.Absolute), (s, _e) =>
                {
                    // Replies over 20 characters are parsed as line data; shorter ones are status
                    // codes, where "1" means no such line and anything else is reported as a busy
                    // server.
                    if (_e.Result.Length > 20)
                    {
                        List<BusLine> lineData = new List<BusLine>();
                        List<String> lineHrefs = new List<String>();
                        var dataLines = _e.Result.Split('\n');
                        // One entry per bus line; entries of 10 characters or fewer, such as the
                        // empty piece after a trailing '\n', are skipped. Each kept entry needs at
                        // least seven '|' columns: 0 href, 1 number, 2 station count, 3 start, 5
                        // end, 6 times.
                        foreach (var line in dataLines.Where(str => str.Length > 10))
                        {
                            var colms = line.Split('|');
                            BusLine tmp = new BusLine();
                            tmp.Href = colms[0];
                            tmp.Number = colms[1];
                            // Strips the "站" suffix before converting, so "12站" becomes "12" and
                            // then 12.
                            tmp.StationCount = colms[2].Replace("站", "").ToInt();
                            tmp.LineStart = colms[3];
                            tmp.Times = colms[6];
                            tmp.LineEnd = colms[5];
                            lineData.Add(tmp);
                            lineHrefs.Add(tmp.Href);
                        }

                        // When anything was parsed, savedBusLines receives the stored lines whose
                        // Href matches a result; btnAddTo_Loaded uses it to decide which add
                        // buttons to show.
                        if (lineData.Count > 0)
                        {
                            this.savedBusLines = BusLineService.GetByHrefs(lineHrefs);
                        }
                        // Rebinds even when nothing was parsed, which clears the previous results
                        // from the list.
                        _buslineListbox.ItemsSource = lineData;
                    }
                    else
                    {
                        if (_e.Result == "1")
                        {
                            MessageBox.Show("未查询到该线路信息");
                        }
                        else
                        {
                            MessageBox.Show("服务器忙，请重试");
                        }
                    }
                }, 20);
            });

        }

        /// <summary>
        /// Renders LayoutRoot into a bitmap, writes it to isolated storage as TempJPEG.jpg, then
        /// copies that file into the phone's media library as SavedPicture.jpg; an exception while
        /// saving to the library is shown in a message box.
        /// </summary>
        private void SavePic()
        {
            WriteableBitmap wBitmap = new WriteableBitmap(LayoutRoot, null);
         
            string outputFile = "TempJPEG.jpg";

            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Removes any earlier capture so the same file name is reused.
                if (isoStore.FileExists(outputFile))
                {
                    isoStore.DeleteFile(outputFile);
                }
                IsolatedStorageFileStream fileStream = isoStore.CreateFile(outputFile);
                // Full-size JPEG at quality 100 with orientation 0.
                wBitmap.SaveJpeg(fileStream, wBitmap.PixelWidth, wBitmap.PixelHeight, 0, 100);
                fileStream.Close();

                // now save to the media library

                try
                {
                    // The written stream was closed above, so the file is reopened read-only for
                    // SavePicture.
                    fileStream = isoStore.OpenFile(outputFile, System.IO.FileMode.Open, FileAccess.Read);


                    MediaLibrary library = new MediaLibrary();
                    library.SavePicture("SavedPicture.jpg", fileStream);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    fileStream.Close();
                }

                MessageBox.Show("ListBox 截图成功保存到本地 \"TempJPEG.jpg\"");
            }
        }
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {


        }
        /// <summary>
        /// Runs as each result row's add button loads. The button is made visible only when
        /// savedBusLines is set and holds no line with this row's Href; otherwise its visibility is
        /// left as it was.
        /// </summary>
        private void btnAddTo_Loaded(object sender, RoutedEventArgs e)
        {
            if (savedBusLines != null)
            {
                Button btn = sender as Button;
                BusLine bl = btn.DataContext as BusLine;
                if (savedBusLines.Count(x => x.Href == bl.Href) == 0)
                {
                    btn.Visibility = Visibility.Visible;
                }
            }
        }

        private void BusLineHisItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
