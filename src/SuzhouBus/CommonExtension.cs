/*
 * Extension helpers for pages, strings and UI elements: typed lookup of named elements, a
 * Chinese-character test, splitting on a whole string separator, and collapsing or showing
 * elements.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace SuzhouBus
{
    public static class CommonExtension
    {
        /// <summary>
        /// The class spans 一 (U+4E00) to 龥 (U+9FA5), and one matching character anywhere is enough.
        /// </summary>
        private static Regex RegCHZN = new Regex("[一-龥]");
        public static T FindByName<T>(this Microsoft.Phone.Controls.PhoneApplicationPage page, string name) where T : class
        {
            // Gives null when no element has that name or the element is not a T.
            return page.FindName(name) as T;
        }
        /// <summary>
        /// 判断名字中是否含中文
        /// </summary>
        public static bool IsHasChZN(this string InputText)
        {
            return RegCHZN.IsMatch(InputText);
        }
        public static string[] Split(this string str, string separator)
        {
            // None keeps empty entries, so "a,,b" split on "," gives three parts, the middle one
            // empty.
            return str.Split(new string[] { separator }, StringSplitOptions.None);
        }
        /// <summary>
        /// 隐藏一个元素
        /// </summary>
        public static void Hide(this UIElement element)
        {
            element.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 显示一个元素
        /// </summary>
        public static void Show(this UIElement element)
        {
            element.Visibility = Visibility.Visible;
        }
    }
}
