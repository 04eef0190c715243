/*
 * Manages one bottom-anchored Admob banner view per placement. Each view is created on first load
 * or show, with its size and unit id taken from AdmobSetting, and is then cached for reuse. Three
 * dictionaries tie the views together: placement to view, view back to placement for the event
 * handlers that only receive the sender, and view to the callback waiting on its load. A load
 * request stores that callback before calling LoadAd, and the loaded or failed event removes and
 * invokes it. Hide only acts on views that already exist.
 */
using GoogleMobileAds.Api;
using XAds.Mediation;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using MS.Async;

namespace XAds.Admob
{
    public class AdmobBannerAdapter : BannerAdapter
    {
        /// <summary>
        /// Entries are added only in CreateViewIfNeed and are never removed here, so a placement
        /// keeps the same view for the adapter's lifetime.
        /// </summary>
        private Dictionary<string, BannerView> _banners = new Dictionary<string, BannerView>();
        /// <summary>
        /// Reverse lookup of _banners, needed because the load events hand back only the sender
        /// view and OnAdLoaded must find its placement to check visibility.
        /// </summary>
        private Dictionary<BannerView, string> _view2placementId = new Dictionary<BannerView, string>();
        /// <summary>
        /// Holds the callback for each view's pending load; an entry exists only from OnRequestLoad
        /// until the matching loaded or failed event removes it.
        /// </summary>
        private Dictionary<BannerView, UnityAction<string>> _loadingActions = new Dictionary<BannerView, UnityAction<string>>();
        protected override void OnInitialize()
        {
            CommonUtil.InitializeIfNot();
        }

        /// <summary>
        /// The load events are subscribed inside the creation block only, so each view gets exactly
        /// one pair of handlers no matter how often it is requested.
        /// </summary>
        private BannerView CreateViewIfNeed(string placementId)
        {
            if (_banners.ContainsKey(placementId))
            {
                return _banners[placementId];
            }
            BannerView _bannerView = null;

            {// create
                var bannerSize = BaseAdModuleSetting<AdmobSetting>.Instance.GetBannerAdSize(placementId);
                var adUnit = BaseAdModuleSetting<AdmobSetting>.Instance.GetBannerAdUnitId(placementId);

                if (LogUtil.isLogEnable)
                {
                    LogUtil.LogFormat("Create Admob Banner with id = {0}", adUnit);
                }

                _bannerView = new BannerView(adUnit, bannerSize, AdPosition.Bottom);
                _banners.Add(placementId, _bannerView);

                _view2placementId.Add(_bannerView, placementId);

                _bannerView.OnAdLoaded += OnAdLoaded;
                _bannerView.OnAdFailedToLoad += OnAdFailedToLoad;
            }
            return _bannerView;
        }

        private BannerView GetView(string placementId)
        {
            if (_banners.ContainsKey(placementId))
            {
                return _banners[placementId];
            }
            return null;
        }


        /// <summary>
        /// A freshly loaded view whose placement IsVisible reports as not visible is hidden again,
        /// and then the pending callback gets null, which means success.
        /// </summary>
        async void OnAdLoaded(object sender, System.EventArgs args)
        {
            Debug.LogFormat("Admob Banner load success!");
            await default(UnityThread);
            var view = sender as BannerView;
            var placementId = _view2placementId[view];
            if (!this.IsVisible(placementId))
            {
                view.Hide();
            }

            if (_loadingActions.ContainsKey(view))
            {
                var action = _loadingActions[view];
                // Removed before invoking so the callback runs at most once, even if it starts
                // another load for the same view.
                _loadingActions.Remove(view);
                action.Invoke(null);
            }
        }
        async void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            await default(UnityThread);
            Debug.LogFormat("Admob Banner load failed:{0}", args.Message);
            var view = sender as BannerView;

            if (_loadingActions.ContainsKey(view))
            {
                var action = _loadingActions[view];
                _loadingActions.Remove(view);
                // The SDK message is the callback argument; a non-null string marks the load as
                // failed.
                action.Invoke(args.Message);
            }
        }

        protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction)
        {
            Debug.LogFormat("Admob Banner Request Load");
            BannerView view = CreateViewIfNeed(placementId);

            var requestBuilder = new AdRequest.Builder();
            if (BaseAdModuleSetting<AdmobSetting>.Instance.enableTestDevices)
            {
                foreach (var id in BaseAdModuleSetting<AdmobSetting>.Instance.testDeviceIDs)
                {
                    requestBuilder.AddTestDevice(id);
                }
            }

            // Stored before LoadAd so it is in place when either load event arrives;
            // Dictionary.Add throws if this view still has a pending load, so only one load per
            // view can be outstanding.
            _loadingActions.Add(view, completeAction);
            AdRequest adRequest = requestBuilder.Build();
            view.LoadAd(adRequest);
        }

        protected override void OnRequestShow(string placementId)
        {
            // Showing builds the view if no load was requested yet, whereas hide does nothing for
            // an unknown placement.
            var view = CreateViewIfNeed(placementId);
            view.Show();
        }
        protected override void OnRequestHide(string placementId)
        {
            var view = GetView(placementId);
            if (view != null)
            {
                view.Hide();
            }
        }

        /// <summary>
        /// Reports ready for any placement, whether or not a banner has loaded.
        /// </summary>
        public override bool IsReady(string placementId)
        {
            return true;
        }
    }
}
