/*
 * Shows the stations of the current bus line along with their bus arrival info. When the page
 * loads, it downloads the line's station list and builds or reuses one Station and one
 * borderListBoxControl per station, both keyed by station id plus line number. New controls are
 * added to the wrap panel, and the list box is rebound. The refresh button repeats the download,
 * which resets the existing controls rather than adding duplicates. Choosing a station, or calling
 * the static ShowLocation, downloads that station's bus location and shows it in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using Microsoft.Xna.Framework.Media;
using SuzhouBus.DataService;

namespace SuzhouBus
{
    public partial class BusLineInfo : PhoneApplicationPage
    {
        /// <summary>
        /// Binds the detail panel to the static current line, which has to be set before this page
        /// is constructed.
        /// </summary>
        public BusLineInfo()
        {
            InitializeComponent();
            BusLineInfoSp.DataContext = Data.CurrentBusLine;

            this.Loaded += new RoutedEventHandler(BusLineInfo_Loaded);
        }

        /// <summary>
        /// This initializer runs once per page instance, so a changed setting only applies to a new
        /// page. Any stored value other than "true" in any letter case, including a missing one
        /// that reads as empty, turns auto-loading off.
        /// </summary>
        bool autoLoad = SettingsHelper.AutoLoadStation.ToLower() == "true";
        
        void BusLineInfo_Loaded(object sender, RoutedEventArgs e)
        {
            LoadStations();
        }

        #region 加载到站车辆信息
        //存储已加载的车站
        Dictionary<string, Station> stationDict = new Dictionary<string, Station>();

        // 存储已加载的border list
        Dictionary<string, borderListBoxControl> borderListBoxControlDict = new Dictionary<string, borderListBoxControl>();

        /// <summary>
        /// The work is deferred 100 ms with a one-shot timer. The tick clears the selection, which
        /// raises this event again, but that second tick finds no selected item and stops, and the
        /// same station can then be chosen again.
        /// </summary>
        private void _stationListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region
            DispatcherTimer Timer = new DispatcherTimer();
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 100);

            Timer.Tick += (_sender, _e) =>
            {
                // Stopping first makes each timer fire exactly once.
                Timer.Stop();
                ListBox lbx = sender as ListBox;
                Station station = lbx.SelectedItem as Station;
                if (station != null)
                {
                    //更改SelectionChanged是会再次触发SelectionChanged
                    lbx.SelectedItem = null;
                    ShowLocation(station);
                }
            };

            Timer.Start();
            #endregion
        }

        IList<Station> SavedStations = new List<Station>();
        /// <summary>
        /// Downloads the station list for Data.CurrentBusLine with a 20-second timeout. Each &amp;
        /// in the line's Href is replaced by ~ so that it stays a single query value. The ticks
        /// value makes each request URL different.
        /// </summary>
        private void LoadStations(ApplicationBarIconButton btn=null)
        {
            //选择一个车次
            string DownloadUrl = string.Format("http://transit-proxy.example/bus.php?a=st&url={0}&td={1}", Data.CurrentBusLine.Href.Replace("&", "~"), DateTime.Now.Ticks);

            HttpHelper.DownloadStringAsync(
                new Uri(DownloadUrl, UriKind.Absolute)
                , (s, _e) =>
                {
                    #region
                    // A response of 30 characters or fewer counts as a failure. Otherwise the body
                    // holds one station per line, with fields split by |: id, name and arrival
                    // time. Lines of 3 characters or fewer are skipped.
                    if (_e.Result.Length > 30)
                    {
                        Util.ShowLoadingSystemTray("正在加载...");
                        string[] Stations = _e.Result.Split('\n');
                        
                        foreach (string _station in Stations.Where(x => x.Length > 3))
                        {
                            string[] detail = _station.Split('|');
                            Station station = new Station();
                            station.SId = detail[0];                    //courseNo
                            station.Number = Data.CurrentBusLine.Number;
                            string Key = station.SId + station.Number;
                            if (stationDict.ContainsKey(Key))
                            {
                                station = stationDict[Key];
                            }
                            station.Name = detail[1];
                            station.ComingTime = detail[2];
                            station.LineStart = Data.CurrentBusLine.LineStart;
                            station.LineEnd = Data.CurrentBusLine.LineEnd;
                            station.Href = Data.CurrentBusLine.Href;

                            // A new station gets a control added through the dispatcher. A known
                            // station only has its count text reset and, when auto-load is on,
                            // queries again.
                            if (!stationDict.ContainsKey(Key))
                            {
                                stationDict.Add(Key, station);
                                borderListBoxControl blc = new borderListBoxControl(autoLoad) { DataContext = station, Width = 450 };
                                borderListBoxControlDict.Add(Key, blc);
                                wrapPanel1.Dispatcher.BeginInvoke(() =>
                                    {
                                        wrapPanel1.Children.Add(blc);
                                    });
                            }
                            else
                            {
                                borderListBoxControl blc = borderListBoxControlDict[Key];
                                blc.ClearStationNum();
                                if (autoLoad)
                                {
                                    blc.LoadStationInfo();
                                }
                            }
                        }
                        // The saved set is read first, so each item's btnAddTo_Loaded sees it.
                        SavedStations = StationService.GetAll();
                        // A fresh list is assigned each time, so the list box rebinds and the item
                        // buttons' Loaded handlers run again against the new SavedStations.
                        stationListBox.ItemsSource = stationDict.Values.ToList();
                        Util.HideSystemTray();
                    }
                    else
                    {
                        MessageBox.Show("获取数据失败，请刷新重试");
                    }
                    #endregion
                }
            ,20);
        }
        #endregion
        

        #region 刷新按钮
        /// <summary>
        /// Refresh reruns the same download, and the existing controls are reused.
        /// </summary>
        private void ApplicationBarIconRefButton_Click(object sender, EventArgs e)
        {
            ApplicationBarIconButton btn = sender as ApplicationBarIconButton;
            LoadStations(btn);
        }
        #endregion


        #region 截取当前页面图片，暂时停止使用
        /// <summary>
        /// Renders LayoutRoot to a bitmap and writes it as a quality-100 JPEG to isolated storage,
        /// replacing any earlier file. It then copies that file into the phone's media library. If
        /// the media library copy fails, the error is shown, and the success message still follows.
        /// </summary>
        private void SavePic()
        {

            //使用WriteableBitmap类将UIElement的图像快照复制到支持绘制和修改的位图中
            // Create a WriteableBitmap object.
            WriteableBitmap bmp = new WriteableBitmap(LayoutRoot, null);

            // Save the WriteableBitmap object to the Isolated Storage, in the JPEG format.
            //将WriteableBitmap对象的图像缓冲区保存到指定的Stream（流），一个JPEG格式文件中。
            String _strFileName = @"TempJPEG.jpg";
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(_strFileName))
                {
                    isf.DeleteFile(_strFileName);
                }
                IsolatedStorageFileStream fileStream = isf.CreateFile(_strFileName);
                bmp.SaveJpeg(fileStream, bmp.PixelWidth, bmp.PixelHeight, 0, 100);
                fileStream.Close();

                // 保存到手机照片库
                try
                {
                    fileStream = isf.OpenFile(_strFileName, FileMode.Open, FileAccess.Read);
                    MediaLibrary mediaLibrary = new MediaLibrary();
                    mediaLibrary.SavePicture("SavedPicture.jpg", fileStream);
                }
                catch (Exception _e)
                {
                    MessageBox.Show(_e.ToString());
                }
                finally
                {
                    fileStream.Close();
                }
                

                MessageBox.Show("ListBox 截图成功保存到本地 \"TempJPEG.jpg\"");
            }
        }
        #endregion

        /// <summary>
        /// The add button is made visible only when no saved station has the same SId. The match
        /// compares the id alone, not the line number. If a match exists, the button's visibility
        /// is left as it was.
        /// </summary>
        private void btnAddTo_Loaded(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            Station station = btn.DataContext as Station;
            if (station != null)
            {
                var savedMatches = SavedStations.Where(x => x.SId == station.SId);
                if (savedMatches.Count() == 0)
                {
                    btn.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Static, so the button behavior can call it without a page instance. The 路 is stripped
        /// from the line number, e.g. 1路 becomes 1, and the raw response text is shown as it
        /// arrives.
        /// </summary>
        public static void ShowLocation(Station s)
        {
            string DownloadUrl = string.Format("http://transit-proxy.example/bus.php?a=l&line={0}&no={1}&td={2}", s.Number.Replace("路", ""), s.SId, DateTime.Now.Ticks);

            HttpHelper.DownloadStringAsync(
                new Uri(DownloadUrl, UriKind.Absolute)
                , (_s, _e) =>
                {
                    MessageBox.Show(_e.Result);
                }
            ,20);
        }
    }
}
