/*
 * Runs the XAds mediation flow from the command line: it takes up to three placement ids from the
 * arguments, activates the AdMob adapter for each ad kind, then loads, checks and shows a rewarded
 * video, a banner and an interstitial, printing each outcome. Each load is awaited before its
 * state is printed. It ends by loading a placement the AdMob setting does not list, printing the
 * setting's rewarded placements, running an action through the Android UI-thread helper and
 * showing the interstitial with the log turned off.
 */
namespace XAds.Example
{
    using System;
    using System.Threading.Tasks;
    using XAds.Admob;
    using XAds.Mediation;
    using XAds.Utils;

    // The game's part: activates the AdMob adapters and uses each part of XAds.
    // Arguments: [rewarded placement] [banner placement] [interstitial placement]
    public class Program
    {
        public static async Task Main(string[] args)
        {
            // Missing arguments fall back to fixed ids: with args {"r1"} the rewarded placement is
            // "r1" while the others stay "banner" and "interst".
            var rewardPlacement = args.Length > 0 ? args[0] : "reward";
            var bannerPlacement = args.Length > 1 ? args[1] : "banner";
            var interstPlacement = args.Length > 2 ? args[2] : "interst";

            XAdMediation.ActiveRewardVideoAdapter<AdmobRewardVideoAdapter>();
            XAdMediation.ActiveBannerAdapter<AdmobBannerAdapter>();
            XAdMediation.ActiveInterstAdapter<AdmobInterstAdapter>();

            // The awaited load gives null on success and an error text otherwise, so the ?? prints
            // "none" after a successful load.
            Console.WriteLine("reward video load error: {0}", await XAdMediation.LoadRewardVideoAsync(rewardPlacement) ?? "none");
            Console.WriteLine("reward video ready: {0}", XAdMediation.IsRewardVideoReady(rewardPlacement));
            XAdMediation.ShowRewardVideo(rewardPlacement, new RewardVideoAdapter.RewardVideoShowOption
            {
                onShowBegin = () => Console.WriteLine("reward video show begins"),
                onComplete = (result) => Console.WriteLine("reward video ends: {0}", result)
            });
            Console.WriteLine("reward video ready again: {0}", XAdMediation.IsRewardVideoReady(rewardPlacement));

            Console.WriteLine("banner load error: {0}", await XAdMediation.LoadBannerAsync(bannerPlacement) ?? "none");
            Console.WriteLine("banner loaded: {0}", XAdMediation.IsBannerLoaded(bannerPlacement));
            XAdMediation.ShowBanner(bannerPlacement);
            Console.WriteLine("banner visible after show: {0}", XAdMediation.IsBannerVisible(bannerPlacement));
            XAdMediation.HideBanner(bannerPlacement);
            Console.WriteLine("banner visible after hide: {0}", XAdMediation.IsBannerVisible(bannerPlacement));

            Console.WriteLine("interstitial load error: {0}", await XAdMediation.LoadInterstAsync(interstPlacement) ?? "none");
            Console.WriteLine("interstitial ready: {0}", XAdMediation.IsInterstReady(interstPlacement));

            XAdMediation.LoadRewardVideo("unknown", (error) => Console.WriteLine("unknown placement load error: {0}", error));
            Console.WriteLine("rewarded placements: {0}", string.Join(", ", BaseAdModuleSetting<AdmobSetting>.Instance.GetAllRewardedAdPlacementIds()));
            AndroidNativeUtil.RunOnUiThread(() => Console.WriteLine("ran on the UI thread"));

            // Only the plug-in's own log lines stop here; the Console line below still prints
            // because it writes directly.
            MediationSetting.logEnable = false;
            Console.WriteLine("interstitial shown, with the log off: {0}", XAdMediation.ShowInterst(interstPlacement));
        }
    }
}
