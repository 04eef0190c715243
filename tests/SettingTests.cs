/*
 * Checks that AdmobSetting, reached through BaseAdModuleSetting's Instance, holds the values of
 * its resource, and that LogUtil writes only while MediationSetting's log switch is on.
 */
using System.Threading.Tasks;
using GoogleMobileAds.Api;
using XAds.Admob;
using XAds.Mediation;
using Xunit;

namespace XAds.Tests
{
    public class SettingTests
    {
        private static AdmobSetting setting
        {
            get { return BaseAdModuleSetting<AdmobSetting>.Instance; }
        }

        [Fact]
        public void AdmobSettingIsReadFromItsResource()
        {
            // "refused" is the placement that MediationTests uses as an ad unit id the SDK
            // rejects.
            Assert.Equal(new[] { "reward", "refused" }, setting.GetAllRewardedAdPlacementIds());
            Assert.Equal(new[] { "TEST-DEVICE" }, setting.testDeviceIDs);
            Assert.True(setting.enableTestDevices);
            Assert.Same(AdSize.SmartBanner, setting.GetBannerAdSize("banner"));
        }

        [Fact]
        public void AdUnitIdIsGooglesTestIdWhileTheKindsTestSwitchIsOnAndNullForAnUnknownPlacement()
        {
            // "reward" gives its configured id rather than Google's test id, while banner and
            // interstitial give the test ids, so each kind's test switch is read on its own.
            Assert.Equal("ca-app-pub-1111/2222", setting.GetRewardedAdUnitId("reward"));
            Assert.Equal(AdmobSetting.TEST_BANNER_AD_UNIT_AD, setting.GetBannerAdUnitId("banner"));
            Assert.Equal(AdmobSetting.TEST_INTERST_AD_UNIT_ID, setting.GetInterstAdUnitId("interst"));
            // An unknown placement gives null instead of throwing.
            Assert.Null(setting.GetRewardedAdUnitId("unknown"));
            Assert.Null(setting.GetInterstAdUnitId("unknown"));
        }

        [Fact]
        public async Task LogLinesFollowTheMediationLogSwitchWhichIsOnWithoutItsResource()
        {
            Assert.True(MediationSetting.logEnable);
            try
            {
                MediationSetting.logEnable = false;
                var hidden = await ConsoleOutput.Of(() => { LogUtil.Log("hidden line"); LogUtil.LogFormat("hidden {0}", "format"); return Task.CompletedTask; });
                MediationSetting.logEnable = true;
                var shown = await ConsoleOutput.Of(() => { LogUtil.Log("shown line"); LogUtil.LogFormat("shown {0}", "format"); return Task.CompletedTask; });
                // With the switch off neither Log nor LogFormat writes anything; with it on,
                // LogFormat prefixes "[XAds]" to the formatted text.
                Assert.Equal("", hidden);
                Assert.Contains("shown line", shown);
                Assert.Contains("[XAds]shown format", shown);
            }
            finally
            {
                // Restores the switch so later tests that read console output still see log lines.
                MediationSetting.logEnable = true;
            }
        }
    }
}
