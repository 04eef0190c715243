// Google Mobile Ads stand-in: the members of GoogleMobileAds.Api that the AdMob adapters call. No ad service
// is reached: an ad loads when its ad unit id has AdMob's form (ca-app-pub-<digits>/<digits>), and every
// event is raised on the caller's thread.
namespace GoogleMobileAds.Api
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class InitializationStatus
    {
    }

    public static class MobileAds
    {
        /// <summary>
        /// The callback runs at once, before Initialize returns, with an empty status, whereas the
        /// real SDK calls it once initialization finishes.
        /// </summary>
        public static void Initialize(Action<InitializationStatus> initCompleteAction)
        {
            initCompleteAction(new InitializationStatus());
        }
    }

    public class AdRequest
    {
        internal readonly List<string> testDevices = new List<string>();

        public class Builder
        {
            private readonly AdRequest _request = new AdRequest();

            public Builder AddTestDevice(string deviceId)
            {
                _request.testDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                return _request;
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition
    {
        Bottom
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class AdErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public abstract class Ad
    {
        private static readonly Regex _adUnitIdForm = new Regex(@"^ca-app-pub-\d+/\d+$");
        private readonly string _adUnitId;
        protected bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        protected Ad(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            Console.WriteLine("[GoogleMobileAds] load {0}, test devices: {1}", _adUnitId, string.Join(",", request.testDevices));
            if(_adUnitId == null || !_adUnitIdForm.IsMatch(_adUnitId))
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "invalid ad unit id '" + _adUnitId + "'" });
                return;
            }
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BannerView : Ad
    {
        /// <summary>
        /// Size and position are ignored here, while the real BannerView places a banner of that
        /// size on screen.
        /// </summary>
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId)
        {
        }

        // nothing is drawn: the adapter keeps which banners are visible
        public void Show()
        {
        }

        public void Hide()
        {
        }
    }

    public abstract class FullScreenAd : Ad
    {
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        protected FullScreenAd(string adUnitId) : base(adUnitId)
        {
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        protected void Present(Action whileOpen)
        {
            loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            whileOpen();
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InterstitialAd : FullScreenAd
    {
        public InterstitialAd(string adUnitId) : base(adUnitId)
        {
        }

        public void Show()
        {
            if(loaded)
            {
                Present(() => { });
            }
        }

        /// <summary>
        /// Only clears the loaded flag, whereas the real Destroy also frees the native ad.
        /// </summary>
        public void Destroy()
        {
            loaded = false;
        }
    }

    public class RewardedAd : FullScreenAd
    {
        // set by a test alone: the next rewarded ad shown is closed before its reward
        public static bool closeNextBeforeReward { get; set; }

        public event EventHandler<Reward> OnUserEarnedReward;
        public event EventHandler<AdErrorEventArgs> OnAdFailedToShow;

        public RewardedAd(string adUnitId) : base(adUnitId)
        {
        }

        public void Show()
        {
            if(!loaded)
            {
                OnAdFailedToShow?.Invoke(this, new AdErrorEventArgs { Message = "rewarded ad is not loaded" });
                return;
            }
            Present(() =>
            {
                if(closeNextBeforeReward)
                {
                    closeNextBeforeReward = false;
                    return;
                }
                // The reward is fixed at type "reward" and amount 1, whereas the real SDK reports
                // the ad unit's configured reward.
                OnUserEarnedReward?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
            });
        }
    }
}
