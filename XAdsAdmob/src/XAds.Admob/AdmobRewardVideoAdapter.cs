/*
 * Loads and shows Admob rewarded ads, with one RewardedAd per ad unit id, one pending load
 * callback per placement and the options of the show in progress per placement. A load request
 * always builds a new ad, stores the callback and loads; the loaded or failed event removes and
 * invokes that callback. A show request stores its options and calls Show. The opening event
 * resets the ad's reward flag and calls onShowBegin. The earned-reward event sets the flag. Close
 * reports Finished or Skipped from that flag and then starts a fresh ad loading, and a show
 * failure reports Failed.
 */
using System.Collections.Generic;
using XAds.Mediation;
using UnityEngine;
using UnityEngine.Events;
using GoogleMobileAds.Api;
using MS.Async;
using System;

namespace XAds.Admob
{
    public class AdmobRewardVideoAdapter : RewardVideoAdapter
    {
        /// <summary>
        /// Keyed by unit id, so placements sharing a unit id (every placement while testRewardedAds
        /// is on) share one entry and a new ad for one replaces the other's.
        /// </summary>
        Dictionary<string, RewardedAd> _rewardedAds = new Dictionary<string, RewardedAd>();

        /// <summary>
        /// IsLoading reads this; an entry lasts from OnRequestLoad until the loaded or failed event
        /// removes it.
        /// </summary>
        Dictionary<string, UnityAction<string>> _loadingCallbacks = new Dictionary<string, UnityAction<string>>();
        /// <summary>
        /// Presence of a placement here marks a show in progress; OnRequestShow adds it and only
        /// the closed or failed-to-show handler removes it.
        /// </summary>
        Dictionary<string, RewardVideoShowOption> _showOptionsDict = new Dictionary<string, RewardVideoShowOption>();
        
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

        private RewardedAd CreateRewardAd(string placementId)
        {
            string unitId = BaseAdModuleSetting<AdmobSetting>.Instance.GetRewardedAdUnitId(placementId);
            if (string.IsNullOrEmpty(unitId))
            {
                throw new System.Exception("can not find admob RewardedAd unitId for placementId = " + placementId);
            }

            if (_rewardedAds.ContainsKey(unitId))
            {
                _rewardedAds.Remove(unitId);
            }

            var rewardedAd = new RewardedAd(unitId);
            _rewardedAds.Add(unitId, rewardedAd);
            
            // Each CreateRewardAd call captures its own flag, shared only by this instance's
            // handlers, so a reward earned on an older instance never affects the new one's
            // result.
            bool gotReward = false;
            
            rewardedAd.OnAdLoaded += async (sender, args) =>
            {
                await default(UnityThread);
                if (LogUtil.isLogEnable)
                {
                    LogUtil.LogFormat("[Admob] reward ad loaded: {0}", placementId);
                }

                // Taken out before the call so the callback fires once per load request.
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
            rewardedAd.OnAdFailedToLoad += async (sender, args) =>
            {
                await default(UnityThread);
                if (LogUtil.isLogEnable)
                {
                    LogUtil.LogFormat("[Admob] reward ad load failed: {0}", args.Message);
                }

                UnityAction<string> completeAction = null;
                if (_loadingCallbacks.ContainsKey(placementId))
                {
                    completeAction = _loadingCallbacks[placementId];
                    _loadingCallbacks.Remove(placementId);
                }

                if (completeAction != null)
                {
                    // The message is prefixed, so a non-null string marks failure and null
                    // success.
                    completeAction("Reward ad load failed:" + args.Message);
                }
            };
            rewardedAd.OnAdClosed += async (sender, args) =>
            {
                await default(UnityThread);
                
                if (LogUtil.isLogEnable)
                {
                    LogUtil.LogFormat("[Admob] close reward ad");
                }
                // Options are removed before onComplete runs, so the callback can request another
                // show for this placement without hitting the duplicate check.
                if (_showOptionsDict.ContainsKey(placementId))
                {
                    var options = _showOptionsDict[placementId];
                    _showOptionsDict.Remove(placementId);
                    if (options.onComplete != null)
                    {
                        // For example, if the user closes before OnUserEarnedReward has set
                        // gotReward, the flag is still false from the opening handler and the
                        // result is Skipped.
                        options.onComplete(gotReward ? RewardVideoShowResult.Finished : RewardVideoShowResult.Skipped);
                    }
                }
                // Runs on every close even with no options stored, replacing the ad with a new
                // instance that loads with no callback, so the next show has an ad on the way
                // without an explicit load.
                CreateRewardAd(placementId).LoadAd(CreateAdRequest());
            };
            // The reward type and amount are only logged; the show result depends on the flag
            // alone.
            rewardedAd.OnUserEarnedReward += async (sender, reward) =>
            {
                await default(UnityThread);
                gotReward = true;
                if (LogUtil.isLogEnable)
                {
                    LogUtil.LogFormat(
                    "[Admob] get reward, type = {0},amount = {1}",
                    reward.Type,
                    reward.Amount);
                }
                    
            };
            rewardedAd.OnAdFailedToShow += async (sender, args) =>
            {
                await default(UnityThread);
                // The options are removed even when onComplete is null, so a later show is
                // allowed; this path reports Failed but does not reload the ad.
                if (_showOptionsDict.ContainsKey(placementId))
                {
                    var options = _showOptionsDict[placementId];
                    _showOptionsDict.Remove(placementId);

                    if (options.onComplete != null)
                    {
                        Debug.LogError(args.Message);
                        options.onComplete(RewardVideoShowResult.Failed);
                    }
                }
            };

            rewardedAd.OnAdOpening += async (sender, args) =>
            {
                await default(UnityThread);
                // Reset at the start of every showing; the options stay stored so the closed or
                // failed-to-show handler can still report.
                gotReward = false;

                if (_showOptionsDict.ContainsKey(placementId))
                {
                    var options = _showOptionsDict[placementId];
                    if (options.onShowBegin != null)
                    {
                        options.onShowBegin();
                    }
                }
            };
            return _rewardedAds[unitId];
        }

        private RewardedAd GetRewardAd(string placementId)
        {
            string unitId = BaseAdModuleSetting<AdmobSetting>.Instance.GetRewardedAdUnitId(placementId);
            if (string.IsNullOrEmpty(unitId))
            {
                return null;
            }

            if (_rewardedAds.ContainsKey(unitId))
            {
                return _rewardedAds[unitId];
            }
            return null;
        }

        public override bool IsLoading(string placementId)
        {
            return _loadingCallbacks.ContainsKey(placementId);
        }
        /// <summary>
        /// An exception from the unit id lookup or IsLoaded is logged and treated as not ready.
        /// </summary>
        public override bool IsReady(string placementId)
        {
            try
            {
                var rewardAd = GetRewardAd(placementId);
                if (rewardAd == null)
                {
                    return false;
                }

                return rewardAd.IsLoaded();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return false;
            }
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

        protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction)
        {
            if (LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("[Admob] request load reward video: {0}", placementId);
            }

            if (_loadingCallbacks.ContainsKey(placementId))
            {
                Debug.LogErrorFormat("{0} is in loading. can not duplicate call", placementId);
                return;
            }

            // A new instance is built even if the current ad is already loaded, and its unit id
            // lookup throws for an unknown placement.
            var rewardedAd = CreateRewardAd(placementId);
            // Added after CreateRewardAd, so its exception leaves no entry to block later loads.
            _loadingCallbacks.Add(placementId, completeAction);
            rewardedAd.LoadAd(CreateAdRequest());
        }

        protected override void OnRequestShow(string placementId, RewardVideoShowOption option)
        {
            // A second show while one is in progress is refused and reported as Failed right away,
            // without touching the ad.
            if (_showOptionsDict.ContainsKey(placementId) && option.onComplete != null)
            {
                Debug.LogError("Already in show, can not duplicate call.");
                option.onComplete(RewardVideoShowResult.Failed);
                return;
            }

            if (LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("[Admob] request show : {0}", placementId);
            }
            // Stored before Show so the opening, failed-to-show and closed handlers can find the
            // options.
            _showOptionsDict.Add(placementId, option);
            GetRewardAd(placementId).Show();
        }
    }
}
