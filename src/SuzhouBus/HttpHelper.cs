/*
 * Downloads a string with WebClient while a loading indicator shows in the system tray, then hands
 * the result to the caller's handler. With a positive timeout, a dispatcher timer and a shared
 * completion flag race the request. If the timer fires first, it calls error, detaches the
 * caller's handler, cancels the request and throws a timeout exception on the UI thread. If the
 * request finishes first, the internal handler runs success or error, hides the tray and sets the
 * flag. With no timeout, this method never hides the tray.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Threading;


namespace SuzhouBus
{
    public static class HttpHelper
    {
        /// <param name="timeoutSecond">超时秒数，0则不启用这个功能</param>
        public static void DownloadStringAsync(Uri address, DownloadStringCompletedEventHandler completedHandler, int timeoutSecond=0,Action success=null,Action error=null)
        {
            #region
            // 开始载入交通信息

            Util.ShowLoadingSystemTray("正在查询,请稍后...");
            WebClient wc = new WebClient();
            if (timeoutSecond > 0)
            {
                bool completed = false;
                DispatcherTimer dispatcherTimer = new DispatcherTimer();
                // The interval is in whole seconds, e.g. 20 gives a 20-second deadline.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, timeoutSecond);
                dispatcherTimer.Tick += (sender, e) =>
                {
                    dispatcherTimer.Stop();
                    if (!completed)
                    {
                        if (error!=null)
                        {
                            error();
                        }
                        wc.DownloadStringCompleted -= completedHandler;//取消操作
                        wc.CancelAsync();
                        // This throws from the timer tick after the caller has already returned,
                        // so the exception does not reach the code that started the download.
                        throw new DownloadStringAsyncTimeoutException(string.Format("获取数据超时,未能在{0}秒内完成,Url:{1}",timeoutSecond,address));
                    }
                };
                dispatcherTimer.Start();

                // Attached before completedHandler, so on completion this handler runs first and
                // sets the flag that stops the timeout from firing.
                wc.DownloadStringCompleted += (sender, e) =>
                {
                    // Cancelled by the timeout, which has already called error.
                    if (e.Cancelled)
                    {
                        return;
                    }
                    if (e.Error != null)
                    {
                        if (error != null)
                        {
                            error();
                        }
                    }
                    else if (success != null)
                    {
                        success();
                    }
                    Util.HideSystemTray();
                    // The timer is not stopped here, so it still ticks once later and only then
                    // sees the flag and stops.
                    completed = true;
                };
            }
            
            wc.DownloadStringCompleted += completedHandler;
            wc.DownloadStringAsync(address);
            #endregion
        }

        private static void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            MessageBox.Show(e.Result);
        }

        private static void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            MessageBox.Show("xx");
        }
    }
}
