/*
 * Holds the serialized Admob configuration and the one-time SDK initialization guard. Each ad kind
 * has a list of placements, and each placement lists a unit id per platform. AdmobSetting, reached
 * by the adapters through BaseAdModuleSetting<AdmobSetting>.Instance, turns a placement id into a
 * unit id by taking the matching placement's Android entry and substituting the kind's test unit
 * id when that kind's test flag is set. It also gives banner sizes and the test device ids that
 * the adapters add to every request. CommonUtil moves through NotInitialized, Pending and
 * Initialized so that MobileAds.Initialize is called at most once however many adapters
 * initialize.
 */
using System.Collections.Generic;
using UnityEngine;
using GoogleMobileAds.Api;
using XAds.Mediation;

namespace XAds.Admob
{
    /// <summary>
    /// Members start at 1, so an unset Platform field holds 0, which is neither member and never
    /// matches the Android check.
    /// </summary>
    public enum Platform
    {
        Android = 1,
        iOS = 2,
    }

    public enum SDKInitializeStatus
    {
        NotInitialized,
        Pending,
        Initialized,
    }

    public class CommonUtil
    {
        /// <summary>
        /// Starts at NotInitialized, the enum's zero value.
        /// </summary>
        static SDKInitializeStatus _status;
        /// <summary>
        /// The status moves to Pending before Initialize is called, so a second call while the SDK
        /// is still starting does nothing; only the completion callback sets Initialized.
        /// </summary>
        public static void InitializeIfNot()
        {
            if (_status == SDKInitializeStatus.NotInitialized)
            {
                _status = SDKInitializeStatus.Pending;
                MobileAds.Initialize((GoogleMobileAds.Api.InitializationStatus status) =>
                {
                    _status = SDKInitializeStatus.Initialized;
                    UnityEngine.Debug.Log("admob initialized");
                });
            }
        }
        /// <summary>
        /// Pending means Initialize has been called but its completion callback has not run yet.
        /// </summary>
        public static SDKInitializeStatus initializeStatus
        {
            get
            {
                return _status;
            }
        }
    }

    /// <summary>
    /// Pairs one platform with one unit id; both fields are edited through serialization and are
    /// read-only from code.
    /// </summary>
    [System.Serializable]
    public class PlatformSetting
    {
        [SerializeField]
        private Platform _platform;

        [SerializeField]
        private string _adUnitId;

        public string adUnitId
        {
            get
            {
                return _adUnitId;
            }
        }
        public Platform platform
        {
            get
            {
                return _platform;
            }
        }
    }

    [System.Serializable]
    public class RewardedAdPlacement
    {
        [SerializeField]
        string _placementId;

        [SerializeField]
        public List<PlatformSetting> _platformSettings = new List<PlatformSetting>();

        public string placementId
        {
            get
            {
                return _placementId;
            }
        }

        /// <summary>
        /// Returns the first entry whose platform is Android, whatever device the code runs on, and
        /// null when there is none.
        /// </summary>
        public PlatformSetting currentPlatformSetting
        {
            get
            {
                foreach (var settings in _platformSettings)
                {
                    if (settings.platform == Platform.Android)
                    {
                        return settings;
                    }
                }
                return null;
            }
        }
    }

    public enum AdSizeType
    {
        Banner = 0,
        Smart = 1,
    }

    [System.Serializable]
    internal class BannerAdPlacement
    {
        [SerializeField]
        string _placementId;
        
        [SerializeField]
        AdSizeType _adSize;

        [SerializeField]
        public List<PlatformSetting> _platformSettings = new List<PlatformSetting>();

        public string placementId
        {
            get
            {
                return _placementId;
            }
        }

        /// <summary>
        /// Maps the serialized choice to the SDK size; a stored value outside the two members, such
        /// as 2, throws instead.
        /// </summary>
        public AdSize adSize
        {
            get
            {
                switch (_adSize)
                {
                    case AdSizeType.Banner:
                        return AdSize.Banner;
                    case AdSizeType.Smart:
                        return AdSize.SmartBanner;
                    default:
                        throw new System.Exception("unsupport adSize:" + _adSize);
                }
            }
        }

        /// <summary>
        /// First Android entry or null; GetBannerAdUnitId uses null to move on to the next matching
        /// placement.
        /// </summary>
        public PlatformSetting currentPlatformSetting
        {
            get
            {
                foreach (var settings in _platformSettings)
                {
                    if (settings.platform == Platform.Android)
                    {
                        return settings;
                    }
                }
                return null;
            }
        }
    }

    [System.Serializable]
    internal class InterstAdPlacement
    {
        [SerializeField]
        string _placementId;
        
        [SerializeField]
        public List<PlatformSetting> _platformSettings = new List<PlatformSetting>();

        public string placementId
        {
            get
            {
                return _placementId;
            }
        }

        /// <summary>
        /// Same Android-only lookup as the other placement types; null leaves GetInterstAdUnitId to
        /// keep scanning.
        /// </summary>
        public PlatformSetting currentPlatformSetting
        {
            get
            {
                foreach (var settings in _platformSettings)
                {
                    if (settings.platform == Platform.Android)
                    {
                        return settings;
                    }
                }
                return null;
            }
        }
    }
    public class AdmobSetting : BaseAdModuleSetting<AdmobSetting>
    {
        /// <summary>
        /// These constants replace the configured unit ids while the matching test flag is set.
        /// </summary>
        public const string TEST_REWARDED_AD_UNIT_ID = "ca-app-pub-3940256099942544/5224354917";
        public const string TEST_BANNER_AD_UNIT_AD = "ca-app-pub-3940256099942544/6300978111";
        public const string TEST_INTERST_AD_UNIT_ID = "ca-app-pub-3940256099942544/1033173712";

        public static readonly bool isPluginEnable = true;
        public const Platform platform = Platform.Android;

        /// <summary>
        /// This flag and the three test flags default to true, so a new settings asset serves test
        /// unit ids and registers test devices until they are turned off.
        /// </summary>
        [SerializeField]
        private bool _enableTestDevices = true;

        [SerializeField]
        private List<string> _testDeviceIDs = new List<string>();

        [SerializeField]
        bool _testRewardedAds = true;
        
        [SerializeField]
        List<RewardedAdPlacement> _rewardedAds = new List<RewardedAdPlacement>();

        [SerializeField]
        bool _testBannerAdsEnable = true;

        [SerializeField]
        List<BannerAdPlacement> _bannerAds = new List<BannerAdPlacement>();

        [SerializeField]
        bool _testInterstAds = true;

        [SerializeField]
        List<InterstAdPlacement> _interstAds = new List<InterstAdPlacement>();

        public bool testRewardedAds
        {
            get
            {
                return _testRewardedAds;
            }
        }
        public bool testBannerAds
        {
            get
            {
                return _testBannerAdsEnable;
            }
        }
        public bool testInterstAds
        {
            get
            {
                return _testInterstAds;
            }
        }
        public bool enableTestDevices
        {
            get
            {
                return _enableTestDevices;
            }
        }
        public List<string> testDeviceIDs
        {
            get
            {
                return _testDeviceIDs;
            }
        }
        
        /// <summary>
        /// Returns ids in list order, keeping duplicates and null ids as stored.
        /// </summary>
        public string[] GetAllRewardedAdPlacementIds()
        {
            List<string> ids = new List<string>();

            foreach (var ad in _rewardedAds)
            {
                ids.Add(ad.placementId);
            }

            return ids.ToArray();
        }
        
        /// <summary>
        /// Scans in list order and returns for the first placement whose id matches and has an
        /// Android entry; a match without one is skipped and the scan goes on. The test id is
        /// returned only once such an entry exists, so even with testRewardedAds on a placement
        /// lacking an Android entry yields null. An empty list returns null without the error log.
        /// </summary>
        public string GetRewardedAdUnitId(string placementId)
        {
            if (_rewardedAds == null || _rewardedAds.Count == 0)
            {
                return null;
            }

            foreach (var placement in _rewardedAds)
            {
                if (placement.placementId == placementId)
                {
                    var platformSetting = placement.currentPlatformSetting;
                    if (platformSetting != null)
                    {
                        if (_testRewardedAds)
                        {
                            return TEST_REWARDED_AD_UNIT_ID;
                        }
                        return platformSetting.adUnitId;
                    }
                }
            }
            Debug.LogErrorFormat("doest not find adUnitId for placement {0}", placementId);
            return null;
        }


        /// <summary>
        /// Returns null when no placement matches; a match returns adSize, which throws for an
        /// unsupported size.
        /// </summary>
        public AdSize GetBannerAdSize(string placementId)
        {
            foreach (var placement in _bannerAds)
            {
                if (placement.placementId == placementId)
                {
                    return placement.adSize;
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the rewarded lookup rules, but a missing placement returns null without logging,
        /// and the banner adapter passes that null straight into BannerView.
        /// </summary>
        public string GetBannerAdUnitId(string placementId)
        {
            foreach (var placement in _bannerAds)
            {
                if (placement.placementId == placementId)
                {
                    var platformSetting = placement.currentPlatformSetting;
                    if (platformSetting != null)
                    {
                        if (testBannerAds)
                        {
                            return TEST_BANNER_AD_UNIT_AD;
                        }
                        return platformSetting.adUnitId;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Null here makes the interstitial adapter's Create throw and its GetInterstAd return
        /// null.
        /// </summary>
        public string GetInterstAdUnitId(string placementId)
        {
            foreach (var placement in _interstAds)
            {
                if (placement.placementId == placementId)
                {
                    var platformSetting = placement.currentPlatformSetting;
                    if (platformSetting != null)
                    {
                        if (testInterstAds)
                        {
                            return TEST_INTERST_AD_UNIT_ID;
                        }
                        return platformSetting.adUnitId;
                    }
                }
            }

            return null;
        }


    }
}
