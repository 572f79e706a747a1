/*
 * Checks saving and deleting favourite lines and stations through the emulator's screen text. A
 * saved item loses its 收藏 or + button, and the tests confirm this still holds when a search is
 * rerun, the page is reopened or the app restarts with the same storage folder. Selection mode
 * with 选择 and 删除 must remove only the checked entries.
 */
using Xunit;

namespace SuzhouBus.Tests
{
    public class FavouritesTests
    {
        /// <summary>
        /// How a saved line's forward button shows up in the screen text, with its icon path.
        /// </summary>
        const string Forward = "[btnForward icons/appbar.next.rest.png]";

        [Fact]
        public void SavingALineHidesItsButtonAndTheNextSearchShowsNoneForIt()
        {
            Phone.Start();
            Phone.Search("1");
            var saved = Phone.Touch("tap 收藏");
            Assert.Contains("  - 1路\n    火车站  -  南门\n    6 05:30-22:00\n  - 1路 [收藏]\n    南门  -  火车站\n", saved);
            // A new search renders exactly as before, so the saved direction keeps its button
            // hidden.
            Assert.Equal(saved, Phone.Search("1"));
        }

        [Fact]
        public void SavedLinesAreListedAfterARestartAndOnlyTheChosenAreDeleted()
        {
            Phone.Start();
            Phone.Search("1");
            Phone.Touch("tap 收藏");
            // The first tap hides that direction's button, so this second tap saves the other
            // direction.
            Phone.Touch("tap 收藏");
            // Restart reuses the same storage folder, so both saved lines must still be there.
            Phone.Restart();
            Assert.Contains("  - 1路 " + Forward + "\n    火车站  -  南门\n  - 1路 " + Forward + "\n    南门  -  火车站\n", Phone.Touch("tap 线路"));
            Phone.Touch("tap 选择");
            // The trailing 2 picks the second match, so only the second direction gets checked.
            Assert.Contains("[ ] 1路 " + Forward + "\n    火车站  -  南门\n[x] 1路", Phone.Touch("tap 1路 2"));
            var left = Phone.Touch("tap 删除");
            Assert.Contains("1路 " + Forward + "\n    火车站  -  南门\n", left);
            Assert.DoesNotContain("南门  -  火车站", left);
        }

        [Fact]
        public void ASavedLinesForwardButtonShowsTheThemedImageAndOpensItsPage()
        {
            Phone.Start();
            Phone.Search("18");
            Phone.Touch("tap 收藏 2");
            Assert.Contains("  - 18路 " + Forward + "\n    观前街  -  独墅湖\n", Phone.Touch("tap 线路"));
            Assert.Contains("== BusLineInfo ==\n18路\n观前街 - 独墅湖\n  - 观前街 [+]\n", Phone.Touch("tap btnForward"));
        }

        [Fact]
        public void TappingAStationOrASavedStationsLocationButtonShowsWhereTheNearestBusIs()
        {
            const string Location = "message: \n最近一班车08:01:10到达人民路北，距三元坊还有3站\n";
            Phone.Start();
            Phone.Search("1");
            Phone.Touch("tap 1路");
            Assert.Contains(Location, Phone.Touch("tap 三元坊"));
            // Saves a station so that its location button on the station list gives the same
            // message.
            Phone.Touch("tap + 5");
            Phone.Touch("back");
            Phone.Touch("tap 站点");
            Assert.Contains(Location, Phone.Touch("tap 位置"));
        }

        [Fact]
        public void SavingAStationHidesItsPlusAndItStaysHiddenWhenThePageOpensAgain()
        {
            // Only 人民路北 lacks [+], because it is the second station and was the one saved.
            const string Stations = "  - 火车站 [+]\n  - 人民路北\n  - 察院场 [+]\n";
            Phone.Start();
            Phone.Search("1");
            Phone.Touch("tap 1路");
            Assert.Contains(Stations, Phone.Touch("tap + 2"));
            Phone.Touch("back");
            Assert.Contains(Stations, Phone.Touch("tap 1路"));
        }

        [Fact]
        public void SavedStationsShowTheirLineEndsAndArrivalAndOnlyTheChosenAreDeleted()
        {
            Phone.Start();
            Phone.Search("1");
            Phone.Touch("tap 1路");
            // Once 人民路北 is saved its + disappears, so the repeated tap on the second + saves 察院场.
            Phone.Touch("tap + 2");
            Phone.Touch("tap + 2");
            Phone.Touch("back");
            // Only 人民路北 shows an arrival time, matching the bus marked there on the line page.
            Assert.Contains("  - 人民路北 [位置]\n    1路   火车站  -  南门\n    08:01:10\n  - 察院场 [位置]\n    1路   火车站  -  南门\n",
                Phone.Touch("tap 站点"));
            Phone.Touch("tap 选择");
            Phone.Touch("tap 人民路北");
            var left = Phone.Touch("tap 删除");
            Assert.DoesNotContain("人民路北", left);
            Assert.Contains("察院场", left);
        }
    }
}
