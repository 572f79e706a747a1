/*
 * Tests the app end to end through the Phone driver, whose Start, Restart and Touch calls return
 * the screen as text that the assertions search. The converter and the string helpers are tested
 * directly. Each end-to-end test calls Phone.Start before anything else.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.Phone.Controls;
using Xunit;

namespace SuzhouBus.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartShowsTheSearchTabAndMakesTheDatabaseOnFirstLaunchOnly()
        {
            var errors = new StringWriter();
            var stderr = Console.Error;
            // Dispatcher.Invoke writes each UI-thread exception to standard error, so capturing it
            // lets the last assertion prove that neither launch raised one.
            Console.SetError(errors);
            try
            {
                var screen = Phone.Start();
                Assert.Contains("== MainPage ==", screen);
                Assert.Contains("pivot: <查询> 线路 站点", screen);
                Assert.Contains("app bar: [设置] [版本信息]", screen);
                var database = Path.Combine(Phone.Store, "isostore:", "SuzhouBus.sdf");
                // The database's write time is read before Restart; an equal time afterwards shows
                // the second launch left the file as it was.
                var made = File.GetLastWriteTimeUtc(database);
                Phone.Restart();
                Assert.Equal(made, File.GetLastWriteTimeUtc(database));
                Assert.Equal("", errors.ToString());
            }
            finally { Console.SetError(stderr); }
        }

        [Fact]
        public void TheNumberBoxDropsUnknownKeysAndSuggestsTheLinesThatStartWithItsText()
        {
            Phone.Start();
            // Typing "1路" leaves only "1" in the box, and the suggestions are the lines that begin
            // with 1.
            Assert.Contains("txtBusNum: [1]  suggestions: 1 10 18 101 118\n", Phone.Touch("type txtBusNum 1路"));
        }

        [Fact]
        public void TheAutoLoadSettingFlipsAndIsKeptAfterARestart()
        {
            Phone.Start();
            Assert.Contains("自动加载站点: (不加载)", Phone.Touch("tap 设置"));
            Assert.Contains("自动加载站点: (加载)", Phone.Touch("tap 自动加载站点"));
            Assert.Contains("== MainPage ==", Phone.Touch("back"));
            // The restart checks that the flipped setting is read back from storage, not kept in
            // memory.
            Phone.Restart();
            Assert.Contains("自动加载站点: (加载)", Phone.Touch("tap 设置"));
        }

        [Fact]
        public void AboutShowsTheVersionMessage()
        {
            Phone.Start();
            Assert.Contains("message: 版本信息\n感谢使用本软件\n前版本1.2\n", Phone.Touch("tap 版本信息"));
        }

        [Fact]
        public void VisibilityConverterShowsTrueNonZeroAndOtherValuesAndInvertsOnBang()
        {
            var converter = new VisibilityConverter();
            Func<object, string, Visibility> convert = (value, parameter) =>
                (Visibility)converter.Convert(value, typeof(Visibility), parameter, CultureInfo.InvariantCulture);
            // true, the nonzero 7L and a non-empty string give Visible; false, 0, 0.0 and null
            // give Collapsed; the "!" parameter inverts, so 0 gives Visible.
            Assert.Equal(Visibility.Visible, convert(true, null));
            Assert.Equal(Visibility.Collapsed, convert(false, null));
            Assert.Equal(Visibility.Collapsed, convert(0, null));
            Assert.Equal(Visibility.Visible, convert(7L, null));
            Assert.Equal(Visibility.Collapsed, convert(0.0, null));
            Assert.Equal(Visibility.Collapsed, convert(null, null));
            Assert.Equal(Visibility.Visible, convert("1路", null));
            Assert.Equal(Visibility.Visible, convert(0, "!"));
        }

        [Fact]
        public void CommonExtensionFindsChineseAndSplitsKeepingEmptyParts()
        {
            Assert.True("1路".IsHasChZN());
            Assert.False("18".IsHasChZN());
            // The empty part between the two adjacent commas is kept, giving three parts.
            Assert.Equal(new[] { "a", "", "b" }, "a,,b".Split(","));
        }
    }
}
