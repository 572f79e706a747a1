/*
 * Parses an int, returning 0 when the string is null or invalid.
 */
using System.Windows.Controls;

namespace SuzhouBus
{
    public static class Ext
    {
        public static int ToInt(this string str)
        {
            int tmp = 0;
            int.TryParse(str, out tmp);
            return tmp;
        }
    }
}
