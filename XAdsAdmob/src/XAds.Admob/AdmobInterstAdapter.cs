/*
 * Loads and shows Admob interstitials, keeping one InterstitialAd per ad unit id and one pending
 * load callback per placement id. Create replaces any ad for the unit and wires its events: a load
 * success or failure takes the placement's callback out of _loadingCallbacks and calls it with
 * null or the error message. A close immediately builds a fresh ad and loads it without a
 * callback. OnRequestLoad rejects a second load for a placement that is still loading, completes
 * at once if the current ad is already loaded, and otherwise creates the ad and loads it. IsReady
 * and show look up the current ad through the placement's unit id.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;
using System.Collections.Generic;
using XAds.Mediation;
using UnityEngine.Events;
using MS.Async;

namespace XAds.Admob
{
    public class AdmobInterstAdapter : InterstAdapter
    {
        /// <summary>
        /// Keyed by unit id rather than placement id, so placements resolving to the same unit id
        /// share one entry; while testInterstAds is on every placement gets the same test id, and
        /// creating for one replaces the others' ad.
        /// </summary>
        Dictionary<string, InterstitialAd> _interstAds = new Dictionary<string, InterstitialAd>();
        /// <summary>
        /// A placement's entry here is what blocks a second OnRequestLoad until a load event
        /// removes it.
        /// </summary>
        Dictionary<string, UnityAction<string>> _loadingCallbacks = new Dictionary<string, UnityAction<string>>();

        /// <summary>
        /// Throws for a placement without a unit id. Any existing ad for the unit is destroyed
        /// before the new one is built, so after a close the shown instance is replaced rather than
        /// reloaded.
        /// </summary>
        private InterstitialAd Create(string placementId)
        {
            string unitId = BaseAdModuleSetting<AdmobSetting>.Instance.GetInterstAdUnitId(placementId);
            if (string.IsNullOrEmpty(unitId))
            {
                throw new Exception("can not find admob adUnitId for placementId = " + placementId);
            }

            if (_interstAds.ContainsKey(unitId))
            {
                _interstAds[unitId].Destroy();
                _interstAds.Remove(unitId);
            }

            if (LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("[Admob] create interst ad {0}", placementId);
            }
            var ad = new InterstitialAd(unitId);
            _interstAds.Add(unitId, ad);
            // Reloads after every close on a new instance; no callback is registered for this
            // reload, so its load events find nothing in _loadingCallbacks and only log.
            ad.OnAdClosed += async (sender, args) =>
            {
                await default(UnityThread);
                Create(placementId).LoadAd(CreateAdRequest());
            };
            ad.OnAdLoaded += async (sender, args) =>
            {
                await default(UnityThread);
                if (LogUtil.isLogEnable)
                {
                    LogUtil.LogFormat("[Admob] interst ad loaded:{0}", placementId);
                }

                // The callback is taken out before it is called, so it runs once per load request
                // even if it requests another load.
                UnityAction<string> completeAction = null;
                if (_loadingCallbacks.ContainsKey(placementId))
                {
                    completeAction = _loadingCallbacks[placementId];
                    _loadingCallbacks.Remove(placementId);
                }

                if (completeAction != null)
                {
                    completeAction(null);
                }
            };
            ad.OnAdFailedToLoad += async (sender, args) =>
            {
                await default(UnityThread);
                if (LogUtil.isLogEnable)
                {
                    LogUtil.LogFormat("[Admob] interst ad load failed:{0}", args.Message);
                }

                // Failure passes the SDK message, so the caller tells success (null) from failure
                // (a non-null string).
                UnityAction<string> completeAction = null;
                if (_loadingCallbacks.ContainsKey(placementId))
                {
                    completeAction = _loadingCallbacks[placementId];
                    _loadingCallbacks.Remove(placementId);
                }

                if (completeAction != null)
                {
                    completeAction(args.Message);
                }
            };

            return _interstAds[unitId];
        }

        /// <summary>
        /// Returns null both for a placement without a unit id and for one whose ad has not been
        /// created yet, instead of throwing like Create.
        /// </summary>
        private InterstitialAd GetInterstAd(string placementId)
        {
            string unitId = BaseAdModuleSetting<AdmobSetting>.Instance.GetInterstAdUnitId(placementId);
            if (string.IsNullOrEmpty(unitId))
            {
                return null;
            }

            if (_interstAds.ContainsKey(unitId))
            {
                return _interstAds[unitId];
            }
            return null;
        }


        protected override void OnActive()
        {
            
        }

        protected override void OnDeactive()
        {
            
        }

        protected override void OnInitialize()
        {
            CommonUtil.InitializeIfNot();
        }

        public override bool IsReady(string placementId)
        {
            var ad = GetInterstAd(placementId);
            if (ad == null)
            {
                return false;
            }
            // True only once the current instance has finished loading; a destroyed-and-replaced
            // ad is never consulted.
            return ad.IsLoaded();
        }
        private AdRequest CreateAdRequest()
        {
            var requestBuilder = new AdRequest.Builder();
            if (BaseAdModuleSetting<AdmobSetting>.Instance.enableTestDevices)
            {
                foreach (var id in BaseAdModuleSetting<AdmobSetting>.Instance.testDeviceIDs)
                {
                    requestBuilder.AddTestDevice(id);
                }
            }

            return requestBuilder.Build();
        }

        protected override void OnRequestLoad(string placementId, UnityAction<string> onCompleted)
        {
            if (_loadingCallbacks.ContainsKey(placementId))
            {
                Debug.LogErrorFormat("{0} is in loading. can not duplicate call", placementId);
                return;
            }

            var current = GetInterstAd(placementId);
            // An ad that is already loaded, such as one reloaded after a close, completes the
            // request at once without a new network request.
            if (current != null && current.IsLoaded())
            {
                onCompleted(null);
                return;
            }

            var ad = Create(placementId);
            // Added after Create so that Create's exception for an unknown placement leaves no
            // entry behind that would block later loads.
            _loadingCallbacks.Add(placementId, onCompleted);
            ad.LoadAd(CreateAdRequest());
        }

        protected override void OnRequestShow(string placementId)
        {
            var ad = GetInterstAd(placementId);
            // With no ad created the show request is dropped, and no callback is involved on this
            // path.
            if (ad == null)
            {
                return;
            }

            ad.Show();
        }
    }
}
