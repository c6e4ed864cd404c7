/*
 * Tests three plug-in pieces: NameService adding suffixes to taken names within their own list,
 * SequenceItem bounding Duration, and the JSON action list of an EXULUSSDK over an SE data
 * service. Classes in the "devices" collection are not run in parallel with one another, since
 * they share static state.
 */
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Plugin;
using FenviZo.Plugin.Service;
using Prism.Events;
using Xunit;

namespace FenviZo.Tests
{
    // The sequence tests change the taken names too: kept apart from them.
    [Collection("devices")]
    public class NameServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so these static lists are set afresh before each
        /// one.
        /// </summary>
        public NameServiceTests()
        {
            NameService.SequenceNames = new List<string> { "Gray0", "Pic_2" };
            NameService.OverlappingNames = new List<string> { "Overlapped" };
        }

        [Fact]
        public void AFreeNameStays()
        {
            Assert.Equal("Gray1", NameService.GetAvailableName("Gray1", NameType.Sequence));
        }

        [Fact]
        public void ATakenNameGetsSuffixOne()
        {
            Assert.Equal("Gray0_1", NameService.GetAvailableName("Gray0", NameType.Sequence));
        }

        [Fact]
        public void ATakenNumberedNameCountsOn()
        {
            // A trailing _number counts up: Pic_2 gives Pic_3, not Pic_2_1.
            Assert.Equal("Pic_3", NameService.GetAvailableName("Pic_2", NameType.Sequence));
        }

        [Fact]
        public void EachListIsKeptApart()
        {
            Assert.Equal("Gray0", NameService.GetAvailableName("Gray0", NameType.Overlapping));
            Assert.Equal("Overlapped", NameService.GetAvailableName("Overlapped", NameType.Sequence));
        }
    }

    public class SequenceItemTests
    {
        [Fact]
        public void DurationBelowMindurationBecomesMinduration()
        {
            // The initializer sets Minduration before Duration, so 2 is raised to 5.
            var item = new SequenceItem { Minduration = 5, Duration = 2 };

            Assert.Equal(5, item.Duration);
        }

        [Fact]
        public void DurationOverTenHoursIsRefused()
        {
            var item = new SequenceItem { Duration = 36000000 };

            // 36000000 ms is ten hours; one more leaves the value at 36000000.
            item.Duration = 36000001;

            Assert.Equal(36000000, item.Duration);
        }
    }

    [Collection("devices")]
    public class EXULUSSDKTests
    {
        [Fact]
        public void GetActionsReturnsTheExposedActionsAsJson()
        {
            var sdk = new EXULUSSDK(new EXULUS_SEDataService(new EventAggregator()));

            // The SDK lists the actions of the EXULUSDataService base class, which marks none.
            Assert.Equal("[]", sdk.GetActions());
        }
    }
}
