/*
 * Value converter that returns the theme-matching 'next' app-bar icon. It ignores the bound value
 * and parameter, and returns the light-theme bitmap when SuzhouBus.App.IsLightTheme() is true,
 * otherwise the dark one. Both bitmaps are static, so every converter instance shares the same two
 * images.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Microsoft.Phone.Controls
{
    public class NextImageConverter : IValueConverter
    {
        private static ImageSource nextLightThemeImage = new BitmapImage(new Uri("icons/appbar.next.rest.light.png", UriKind.Relative));
        private static ImageSource nextDarkThemeImage = new BitmapImage(new Uri("icons/appbar.next.rest.png", UriKind.Relative));

        public NextImageConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return SuzhouBus.App.IsLightTheme() ? nextLightThemeImage : nextDarkThemeImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
