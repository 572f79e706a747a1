/*
 * Turns a bound value into Visibility for one-way bindings. Booleans map directly, int, short,
 * long, float and double are visible when nonzero, null is collapsed, and every other value counts
 * as visible. A converter parameter of "!" inverts the result.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Microsoft.Phone.Controls
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // bool obj will be converted to visibility.
            bool isVisible = true;
            if (value is bool)
            {
                isVisible = (bool)value;
            }
            else if (value is int || value is short || value is long)
            {
                // Example: a long 0 gives Collapsed and 7 gives Visible; a short -1 is also
                // Visible, since any nonzero value counts.
                isVisible = (0 == System.Convert.ToInt64(value)) ? false : true;
            }
            else if (value is float || value is double)
            {
                isVisible = (0 == System.Convert.ToDouble(value)) ? false : true;
            }
            else if (value == null)
            {
                isVisible = false;
            }

            // A null parameter means no inversion, but a parameter that is not a string makes this
            // cast throw.
            if ((string)parameter == "!")
            {
                // Reverse.
                isVisible = !isVisible;
            }

            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Any two-way binding that uses this converter fails here when it writes back.
            throw new NotSupportedException();
        }
    }
}
