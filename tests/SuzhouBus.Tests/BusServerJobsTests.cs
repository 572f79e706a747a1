/*
 * Exercises the app's bus-server jobs end to end through the emulator: line search, the line page
 * with its stations and bus positions, per-station arrival counts, and request timeouts. Most
 * tests start the app, search and tap, then match the rendered screen text. Two tests point the
 * default web proxy at a local listener that either refuses connections or never answers, and
 * restore the proxy in a finally block so later tests reach the usual server again. OpenLine opens
 * a line page directly, without a search, from an href and number a test supplies.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using Microsoft.Phone;
using Xunit;

namespace SuzhouBus.Tests
{
    public class BusServerJobsTests
    {
        /// <summary>
        /// The number is set separately from the href, so a test can pair a known href with a
        /// number of its own choosing, as the double-tap test does with 99路.
        /// </summary>
        static string OpenLine(string href, string number) => Emulator.Run(() =>
        {
            Data.CurrentBusLine = new BusLine { Href = href, Number = number };
            MainPage.Navigate("/BusLineInfo.xaml");
        });

        [Fact]
        public void SearchListsEachDirectionWithItsEndsStationCountAndTimes()
        {
            Phone.Start();
            var screen = Phone.Search("1");
            Assert.Contains("  - 1路 [收藏]\n    火车站  -  南门\n    6 05:30-22:00\n  - 1路 [收藏]\n    南门  -  火车站\n", screen);
            Assert.Contains("  - 10路 [收藏]\n    苏州乐园  -  火车站\n    7 06:00-21:00\n", screen);
            Assert.Contains("  - 18路 [收藏]\n    观前街  -  独墅湖\n    5 06:30-20:30\n", screen);
        }

        [Fact]
        public void SearchSaysWhenTheLineIsUnknownOrTheServerIsBusy()
        {
            Phone.Start();
            Assert.Contains("message: \n未查询到该线路信息\n", Phone.Search("99"));
            // An empty search number is expected to show the busy-server message, not the
            // unknown-line one.
            Assert.Contains("message: \n服务器忙，请重试\n", Phone.Search(""));
        }

        [Fact]
        public void TheLinePageShowsItsStationsOutlinesWhereABusIsAndRefreshesTheSameControls()
        {
            Phone.Start();
            Phone.Search("1");
            var page = Phone.Touch("tap 1路");
            Assert.Contains("== BusLineInfo ==\n1路\n火车站 - 南门\n", page);
            // {Yellow} marks the station where a bus is, followed by its time; the other stations
            // show the prompt to double-tap.
            Assert.Contains("火车站\n双击查询\n{Yellow} 人民路北\n08:01:10\n双击查询\n察院场\n双击查询\n", page);
            Assert.Contains("三元坊\n3站\n", Phone.Touch("doubletap 三元坊"));
            // Refresh must give back the original screen, so the 3站 count fetched for 三元坊 just
            // before this is expected to reset to 双击查询.
            Assert.Equal(page, Phone.Touch("tap 刷新"));
        }

        [Fact]
        public void ALineThatFailsToLoadSaysSo()
        {
            Phone.Start();
            Assert.Contains("message: \n获取数据失败，请刷新重试\n", OpenLine("/line.php?id=404", "1路"));
        }

        [Fact]
        public void DoubleTapShowsABusAtTheStationNoBusOrHowManyStationsBackItIs()
        {
            Phone.Start();
            Phone.Search("1");
            Phone.Touch("tap 1路");
            Assert.Contains("{Yellow} 人民路北\n08:01:10\n即将入站\n", Phone.Touch("doubletap 人民路北"));
            Assert.Contains("火车站\n没有到站数\n", Phone.Touch("doubletap 火车站"));
            Assert.Contains("乐桥\n2站\n", Phone.Touch("doubletap 乐桥"));
            // The listener is stopped right after its port is taken, so requests through this
            // proxy cannot connect and the double-tap shows its retry text.
            var proxy = WebRequest.DefaultWebProxy;
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port);
            closed.Stop();
            try { Assert.Contains("察院场\n查询失败，双击重试\n", Phone.Touch("doubletap 察院场")); }
            finally { WebRequest.DefaultWebProxy = proxy; }
            // The href is one that loads, but the number is set to 99路, and the next double-tap is
            // then expected to fail.
            OpenLine("/line.php?id=1&dir=up", "99路");
            Assert.Contains("乐桥\n查询失败，双击重试\n", Phone.Touch("doubletap 乐桥"));
        }

        [Fact]
        public void WithAutoLoadOnTheCountsComeWithoutATapAndAgainOnRefresh()
        {
            Phone.Start();
            Phone.Touch("tap 设置");
            // Turns on the auto-load setting before the line is opened, so counts such as 1站
            // appear without any double-tap.
            Phone.Touch("tap 自动加载站点");
            Phone.Touch("back");
            Phone.Search("1");
            var page = Phone.Touch("tap 1路");
            Assert.Contains("火车站\n没有到站数\n{Yellow} 人民路北\n08:01:10\n即将入站\n察院场\n1站\n", page);
            Assert.Equal(page, Phone.Touch("tap 刷新"));
        }

        [Fact]
        public void ARequestPastItsTimeoutGoesToTheAppsHandlerAndItsLateReplyIsIgnored()
        {
            Phone.Start();
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port);
            // Read by the background thread below, which also gives up after 10000 ms if no
            // exception ever arrives.
            Exception handled = null;
            var called = false;
            // Holds the request unanswered until the timeout has been handled, then drops it.
            new Thread(() => { using (silent.AcceptTcpClient()) SpinWait.SpinUntil(() => handled != null, 10000); }) { IsBackground = true }.Start();
            try
            {
                var screen = Emulator.Run(() =>
                {
                    // Subscribes before the request starts, so the timeout exception is recorded
                    // instead of left unhandled.
                    Application.Current.UnhandledException += (s, e) => handled = e.ExceptionObject;
                    // The third argument, 1, is the timeout; the callback only sets called, which
                    // must stay false.
                    HttpHelper.DownloadStringAsync(new Uri("http://bus-query.example/bus.php?a=bn&no=1"), (s, e) => called = true, 1);
                });
                Assert.IsType<DownloadStringAsyncTimeoutException>(handled);
                Assert.False(called);
                Assert.Contains("== MainPage ==", screen);
                // No progress indicator should remain on screen after the timeout.
                Assert.DoesNotContain("progress:", screen);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                // Stopping the listener frees its port and ends any connection still waiting on
                // it.
                silent.Stop();
            }
        }
    }
}
