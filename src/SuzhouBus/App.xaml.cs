using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace SuzhouBus
{
    public partial class App : Application
    {
        /// <summary>
        /// The theme is read once from the PhoneLightThemeVisibility resource and cached in
        /// isLightTheme for the rest of the process.
        /// </summary>
        public static bool IsLightTheme()
        {
            if (!isLightTheme.HasValue)
            {
                Visibility visibility = (Visibility)App.Current.Resources["PhoneLightThemeVisibility"];
                isLightTheme = visibility == Visibility.Visible;
            }
            return isLightTheme.Value;
        }
        private static bool? isLightTheme = null;
        
        public PhoneApplicationFrame RootFrame { get; private set; }
        public App()
        {
            // Hooked before InitializeComponent so exceptions raised while loading App.xaml are
            // also caught.
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();
            // Frame rate counter and disabled idle detection apply only under a debugger, so a
            // debug session is not cut off by the screen locking.
            if (Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // The local database is created on first launch only; every data service call assumes
            // it exists.
            using (var context = new BusDataContext())
            {
                if (!context.DatabaseExists())
                {
                    context.CreateDatabase();
                }
            }
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Every unhandled exception is marked handled, so the app keeps running instead of
            // closing; only the system tray is hidden.
            Util.HideSystemTray();
            e.Handled = true;
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation, which keeps the splash screen up
            // until a page can render.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
