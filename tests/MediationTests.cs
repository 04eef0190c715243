/*
 * Tests XAdMediation through its static methods with the AdMob adapters and two hand-driven
 * adapters, checking load results, readiness, show callbacks and console output. A load result is
 * an error string, null meaning success, read either from a completion callback wrapped in a
 * TaskCompletionSource or from the Async form. DeclarationOrderer fixes the order, so the first
 * test can count on no adapter being active yet. LaterAdapter and LaterInterstAdapter keep their
 * load callbacks in one shared list so a test decides when and how those loads finish.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GoogleMobileAds.Api;
using UnityEngine.Events;
using XAds.Admob;
using XAds.Mediation;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace XAds.Tests
{
    // XAdMediation keeps its adapters in static fields: these tests run in the order they are written
    [TestCaseOrderer("XAds.Tests.DeclarationOrderer", "XAds.Tests")]
    public class MediationTests
    {
        [Fact]
        public async Task LoadBannerWithNoAdapterReportsNoAdaptersFound()
        {
            // done.SetResult is the completion callback, so awaiting done.Task yields the error
            // text the load reported.
            var done = new TaskCompletionSource<string>();
            XAdMediation.LoadBanner("banner", done.SetResult);
            // Holds only before any test activates an adapter; nothing below deactivates the
            // banner adapter afterwards.
            Assert.Equal("no adapters found", await done.Task);
        }

        [Fact]
        public async Task ActivatingTheAdmobAdaptersInitializesTheSdkOnceAndDeactivationTakesOneOutOfService()
        {
            var output = await ConsoleOutput.Of(() =>
            {
                ActivateAdmob();
                return Task.CompletedTask;
            });
            // Activating three AdMob adapters logs the initialization exactly once, so they share
            // one SDK start.
            Assert.Single(Regex.Matches(output, "admob initialized"));
            Assert.Equal(SDKInitializeStatus.Initialized, CommonUtil.initializeStatus);

            Assert.Null(await XAdMediation.LoadRewardVideoAsync("reward"));
            XAdMediation.DeactiveRewardVideoAdapter<AdmobRewardVideoAdapter>();
            // A deactivated adapter no longer counts for readiness, and reactivating it reports
            // the already loaded ad ready again with no load in between.
            Assert.False(XAdMediation.IsRewardVideoReady("reward"));
            XAdMediation.ActiveRewardVideoAdapter<AdmobRewardVideoAdapter>();
            Assert.True(XAdMediation.IsRewardVideoReady("reward"));
        }

        [Fact]
        public async Task RewardVideoLoadsShowsToTheEndAndLoadsTheNextOne()
        {
            ActivateAdmob();
            var done = new TaskCompletionSource<string>();
            XAdMediation.LoadRewardVideo("reward", done.SetResult);
            Assert.Null(await done.Task);
            Assert.True(XAdMediation.IsRewardVideoReady("reward"));

            // Show returns the list at once, so this expects both callbacks to run synchronously
            // inside ShowRewardVideo, begin first.
            var events = Show("reward");
            Assert.Equal(new[] { "begin", "Finished" }, events);
            // Ready again after the show, since the adapter is expected to start the next load
            // when the video ends.
            Assert.True(XAdMediation.IsRewardVideoReady("reward"));
        }

        [Fact]
        public async Task BannerLoadsShowsAndHides()
        {
            ActivateAdmob();
            Assert.Null(await XAdMediation.LoadBannerAsync("banner"));
            Assert.True(XAdMediation.IsBannerLoaded("banner"));
            XAdMediation.ShowBanner("banner");
            Assert.True(XAdMediation.IsBannerVisible("banner"));
            XAdMediation.HideBanner("banner");
            Assert.False(XAdMediation.IsBannerVisible("banner"));
        }

        [Fact]
        public async Task InterstitialLoadsWithTheTestDevicesShowsAndLoadsTheNextOne()
        {
            ActivateAdmob();
            var output = await ConsoleOutput.Of(async () =>
            {
                var done = new TaskCompletionSource<string>();
                XAdMediation.LoadInterst("interst", done.SetResult);
                Assert.Null(await done.Task);
                Assert.True(XAdMediation.IsInterstReady("interst"));
                Assert.True(XAdMediation.ShowInterst("interst"));
            });
            Assert.True(XAdMediation.IsInterstReady("interst"));
            // The load before the show and the one started by the show each log the test unit id
            // with the setting's test device, hence two matches.
            Assert.Equal(2, Regex.Matches(output, "load " + AdmobSetting.TEST_INTERST_AD_UNIT_ID + ", test devices: TEST-DEVICE").Count);
        }

        [Fact]
        public async Task RewardVideoEndsSkippedWhenClosedBeforeItsRewardAndFailedWhenNoAdapterIsReady()
        {
            ActivateAdmob();
            Assert.Null(await XAdMediation.LoadRewardVideoAsync("reward"));
            // Makes the next rewarded ad close before granting its reward, which the show reports
            // as Skipped.
            RewardedAd.closeNextBeforeReward = true;
            Assert.Equal(new[] { "begin", "Skipped" }, Show("reward"));
            // "refused" never loads, so with no ready adapter only Failed arrives and no begin.
            Assert.Equal(new[] { "Failed" }, Show("refused"));
        }

        [Fact]
        public async Task LoadsReportAnAdUnitIdThatTheSdkRefusesAndAPlacementWhoseLoadThrowsEachTime()
        {
            ActivateAdmob();
            // "refused" is a listed rewarded placement whose ad unit id the SDK rejects.
            Assert.Equal("load reward video failed", await XAdMediation.LoadRewardVideoAsync("refused"));
            // Two rounds check that a failed load leaves nothing pending: the second attempt fails
            // the same way.
            for(var attempt = 0; attempt < 2; attempt++)
            {
                var rewardVideo = XAdMediation.LoadRewardVideoAsync("unknown");
                var interst = XAdMediation.LoadInterstAsync("unknown");
                var banner = XAdMediation.LoadBannerAsync("unsupported");
                // Each task is already complete when returned, so these failures come back without
                // waiting on an ad network.
                Assert.True(rewardVideo.IsCompleted && interst.IsCompleted && banner.IsCompleted);
                Assert.Equal("load reward video failed", await rewardVideo);
                Assert.Equal("load interst failed", await interst);
                Assert.Equal("load banner failed", await banner);
            }
        }

        [Fact]
        public async Task LoadTriesTheNextAdapterWhenAdmobFailsAndASecondLoadSharesTheFirstOnesResult()
        {
            ActivateAdmob();
            // Activated after AdMob, so the test expects a failed AdMob load to fall through to
            // these adapters.
            XAdMediation.ActiveRewardVideoAdapter<LaterAdapter>();
            XAdMediation.ActiveInterstAdapter<LaterInterstAdapter>();
            try
            {
                var first = XAdMediation.LoadRewardVideoAsync("refused");
                var second = XAdMediation.LoadRewardVideoAsync("refused");
                var interst = new[] { XAdMediation.LoadInterstAsync("later"), XAdMediation.LoadInterstAsync("later"), XAdMediation.LoadInterstAsync("later") };
                Assert.False(first.IsCompleted || second.IsCompleted || interst.Any(load => load.IsCompleted));
                // One rewarded and one interstitial callback: the second rewarded load and the
                // extra interstitial loads joined the loads already in flight instead of asking an
                // adapter again.
                Assert.Equal(2, LaterAdapter.pending.Count);
                // Passing null reports success; index 0 is the rewarded load because it was
                // requested first.
                LaterAdapter.pending[0](null);
                LaterAdapter.pending[1](null);
                Assert.Null(await first);
                Assert.Null(await second);
                // Still two, so finishing the loads started no new request.
                Assert.Equal(2, LaterAdapter.pending.Count);
                // new string[3] is three nulls: all interstitial loads share the one success.
                Assert.Equal(new string[3], await Task.WhenAll(interst));
            }
            finally
            {
                // Done in finally so these adapters do not stay active for later tests when an
                // assertion fails.
                XAdMediation.DeactiveRewardVideoAdapter<LaterAdapter>();
                XAdMediation.DeactiveInterstAdapter<LaterInterstAdapter>();
            }
        }

        /// <summary>
        /// Each test calls this itself so it does not depend on an earlier test having activated
        /// the adapters.
        /// </summary>
        private static void ActivateAdmob()
        {
            XAdMediation.ActiveRewardVideoAdapter<AdmobRewardVideoAdapter>();
            XAdMediation.ActiveBannerAdapter<AdmobBannerAdapter>();
            XAdMediation.ActiveInterstAdapter<AdmobInterstAdapter>();
        }

        /// <summary>
        /// Records callbacks in call order; result.ToString gives the outcome's enum name, such as
        /// "Finished".
        /// </summary>
        private static List<string> Show(string placementId)
        {
            var events = new List<string>();
            XAdMediation.ShowRewardVideo(placementId, new RewardVideoAdapter.RewardVideoShowOption
            {
                onShowBegin = () => events.Add("begin"),
                onComplete = (result) => events.Add(result.ToString())
            });
            return events;
        }

        // stands in the place of a second ad network, and answers a load only when the test says so
        public class LaterAdapter : RewardVideoAdapter
        {
            /// <summary>
            /// Shared by both test adapters, so entries follow the order in which loads reached
            /// either of them.
            /// </summary>
            public static readonly List<UnityAction<string>> pending = new List<UnityAction<string>>();

            /// <summary>
            /// Always answers not loading and not ready, even after its callback has been called.
            /// </summary>
            public override bool IsLoading(string placementId) { return false; }
            public override bool IsReady(string placementId) { return false; }
            protected override void OnActive() { }
            protected override void OnDeactive() { }
            protected override void OnInitialize() { }
            /// <summary>
            /// Keeps the callback unanswered; the test invokes it later to finish the load.
            /// </summary>
            protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction) { pending.Add(completeAction); }
            protected override void OnRequestShow(string placementId, RewardVideoShowOption option) { }
        }

        public class LaterInterstAdapter : InterstAdapter
        {
            public override bool IsReady(string placementId) { return false; }
            protected override void OnInitialize() { }
            protected override void OnActive() { }
            protected override void OnDeactive() { }
            protected override void OnRequestLoad(string placementId, UnityAction<string> onCompleted) { LaterAdapter.pending.Add(onCompleted); }
            protected override void OnRequestShow(string placementId) { }
        }
    }

    public class DeclarationOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Methods of one class get metadata tokens in the order they are declared in the
            // source, so sorting by token gives declaration order.
            return testCases.OrderBy(testCase => testCase.TestMethod.Method.ToRuntimeMethod().MetadataToken);
        }
    }
}
