/*
 * Routes ad requests for three formats across registered adapters: each format has a static
 * dictionary mapping adapter type to a single instance, created and initialized on first
 * activation and only ever deactivated, never removed. Loads try active adapters one at a time in
 * dictionary enumeration order and stop at the first that reports no error, while a per-placement
 * signal lets concurrent loads of the same placement await the running attempt instead of starting
 * another. Readiness checks and show calls pick the first active adapter that is ready.
 */
namespace XAds.Mediation
{ 
    using System.Collections.Generic;
    using MS.Async;
    using System.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.Events;

    public class XAdMediation
    {
        /// <summary>
        /// One rewarded video adapter per concrete type; the key is the generic argument given to
        /// ActiveRewardVideoAdapter, so activating the same type twice reuses the instance.
        /// </summary>
        private static Dictionary<System.Type, RewardVideoAdapter> _rewardVideoAdapterDict = new Dictionary<System.Type, RewardVideoAdapter>();

        /// <summary>
        /// T needs a public parameterless constructor because Activator builds it; Initialize runs
        /// only on first registration, while Active runs on every call but does nothing when
        /// already active.
        /// </summary>
        public static void ActiveRewardVideoAdapter<T>() where T:RewardVideoAdapter
        {
            var type = typeof(T);
            T adapter = null;
            if(_rewardVideoAdapterDict.ContainsKey(type) == false)
            {
                adapter = System.Activator.CreateInstance(typeof(T)) as T;
                adapter.Initialize();
                _rewardVideoAdapterDict.Add(type,adapter);
            }
            else
            {
                adapter = _rewardVideoAdapterDict[type] as T;
            }
            adapter.Active();
            if(LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("ActiveRewardVideoAdapter: {0}",typeof(T));
            }
        }

        /// <summary>
        /// Types never activated are ignored; a deactivated adapter stays registered and can be
        /// reactivated later without being initialized again.
        /// </summary>
        public static void DeactiveRewardVideoAdapter<T>() where T:RewardVideoAdapter
        {
            var type = typeof(T);
            if(_rewardVideoAdapterDict.ContainsKey(type) == false)
            {
                return;
            }
            _rewardVideoAdapterDict[type].Deactive();
            if(LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("DeactiveRewardVideoAdapter: {0}",typeof(T));
            }
        }

        /// <summary>
        /// True as soon as any active adapter reports ready; an adapter whose IsReady throws is
        /// logged and skipped instead of failing the whole query.
        /// </summary>
        public static bool IsRewardVideoReady(string placementId)
        {
            foreach(var kvp in _rewardVideoAdapterDict)
            {
                var adapter = kvp.Value;
                try
                {
                    if(adapter.isActive && adapter.IsReady(placementId))
                    {
                        return true;
                    }
                }
                catch(System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return false;
        }

        /// <summary>
        /// Pending rewarded video loads keyed by placement id; an entry exists only while a load is
        /// running and is removed before its signal is completed.
        /// </summary>
        private static Dictionary<string,ManualSingal<string>> _loadingRewardVideoSingals = new Dictionary<string, ManualSingal<string>>();

        /// <summary>
        /// Returns null on success or an error string. Example: with active adapters A then B, if A
        /// reports "no fill" and B reports null, A's failure is logged, the shared signal completes
        /// with null and the method returns null; if both fail or none is active, the result is
        /// "load reward video failed".
        /// </summary>
        public static async Task<string> LoadRewardVideoAsync(string placementId)
        {
            // A caller arriving while the same placement is loading waits for that load's outcome
            // instead of sending a second request to the adapters.
            if(_loadingRewardVideoSingals.ContainsKey(placementId))
            {
                return await _loadingRewardVideoSingals[placementId];
            }
            var loadingSingal = new ManualSingal<string>();
            _loadingRewardVideoSingals.Add(placementId,loadingSingal);

            var it = _rewardVideoAdapterDict.GetEnumerator();
            while(it.MoveNext())
            {
                var adapter = it.Current.Value;
                if(adapter.isActive)
                {
                    // A fresh signal per adapter turns its callback into something awaitable, so
                    // adapters are tried strictly one after another, never in parallel.
                    ManualSingal<string> singal = new ManualSingal<string>();
                    try
                    {
                        adapter.Load(placementId,(err) =>
                        {
                            singal.SetResult(err);
                        });
                    }
                    catch(System.Exception e)
                    {
                        // A synchronous throw from Load counts as that adapter's failure, with the
                        // exception message as its error, and the loop goes on to the next
                        // adapter.
                        Debug.LogException(e);
                        singal.SetResult(e.Message);
                    }
                    if(string.IsNullOrEmpty(await singal))
                    {
                        // Removing the entry before completing the shared signal means any call
                        // made from here on starts a new load rather than joining this finished
                        // one.
                        _loadingRewardVideoSingals.Remove(placementId);
                        loadingSingal.SetResult(null);
                        LogUtil.LogFormat("load reward video success:{0}",placementId);
                        return null;
                    }
                    else
                    {
                        LogUtil.LogFormat("[{0}]load reward video failed,try next adapter",adapter.GetType());
                    }
                }
            }
            // Reached when no active adapter succeeded, including when none is registered or
            // active at all.
            var error = "load reward video failed";
            _loadingRewardVideoSingals.Remove(placementId);
            loadingSingal.SetResult(error);
            return error;
        }

        /// <summary>
        /// Callback form of LoadRewardVideoAsync; exceptions become their message, so
        /// completeAction, when given, is called with null or an error text.
        /// </summary>
        public static async void LoadRewardVideo(string placementId,UnityAction<string> completeAction = null)
        {
            string error = null;
            try
            {
                error = await LoadRewardVideoAsync(placementId);
            }
            catch(System.Exception e)
            {
                error = e.Message;
            }
            if(completeAction != null)
            {
                completeAction(error);
            }
        }

        /// <summary>
        /// Shows on the first active adapter that reports ready; if none does, a warning is logged
        /// and onComplete, when set, is called at once with Failed. An exception from IsReady or
        /// Show is logged and the next adapter is tried.
        /// </summary>
        public static void ShowRewardVideo(string placementId,RewardVideoAdapter.RewardVideoShowOption option)
        {
            foreach(var kvp in _rewardVideoAdapterDict)
            {
                var adapter = kvp.Value;
                try
                {
                    if(adapter.isActive && adapter.IsReady(placementId))
                    {
                        if(LogUtil.isLogEnable)
                        {
                            LogUtil.LogFormat("ShowRewardVideo,placement = {0},adapter = {1}",placementId,adapter.GetType().Name);
                        }
                        adapter.Show(placementId,option);
                        return;
                    }
                }
                catch(System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            LogUtil.Warn("No available adapter");
            if(option.onComplete != null)
            {
                option.onComplete(RewardVideoAdapter.RewardVideoShowResult.Failed);
            }
        }
        /// <summary>
        /// Banner adapters by concrete type, registered and activated the same way as rewarded
        /// video ones but without log output.
        /// </summary>
        private static Dictionary<System.Type,BannerAdapter> _bannerAdapterDict = new Dictionary<System.Type, BannerAdapter>();
        public static void ActiveBannerAdapter<T>() where T:BannerAdapter
        {
            var type = typeof(T);
            T adapter = null;
            if(_bannerAdapterDict.ContainsKey(type) == false)
            {
                adapter = System.Activator.CreateInstance(typeof(T)) as T;
                adapter.Initialize();
                _bannerAdapterDict.Add(typeof(T),adapter);
            }
            else
            {
                adapter = _bannerAdapterDict[type] as T;
            }
            adapter.Active();
        }

        public static void DeactiveBannerAdapter<T>() where T:BannerAdapter
        {
            var type = typeof(T);
            if(_bannerAdapterDict.ContainsKey(type) == false)
            {
                return;
            }
            _bannerAdapterDict[type].Deactive();
        }
        /// <summary>
        /// Pending banner loads keyed by placement id, present only while a load runs.
        /// </summary>
        private static Dictionary<string,ManualSingal<string>> _loadingBannerPlacements = new Dictionary<string, ManualSingal<string>>();
        /// <summary>
        /// Unlike the other formats, this returns at once when no adapter is registered or an
        /// active adapter already holds the placement as Loaded, so a loaded banner is not
        /// requested again.
        /// </summary>
        public static async Task<string> LoadBannerAsync(string placementId)
        {
            // Only an empty registry gives this message; adapters that are registered but all
            // inactive fall through to "load banner failed".
            if(_bannerAdapterDict.Count == 0)
            {
                return "no adapters found";
            }
            if(IsBannerLoaded(placementId))
            {
                LogUtil.LogFormat("Load Banner success :{0}",placementId);
                return null;
            }
            if(_loadingBannerPlacements.ContainsKey(placementId))
            {
                // Joins the load already running for this placement and returns its result.
                return await _loadingBannerPlacements[placementId];
            }
            var loadSingal = new ManualSingal<string>();
            _loadingBannerPlacements.Add(placementId,loadSingal);
            foreach(var kvp in _bannerAdapterDict)
            {
                var adapter = kvp.Value;
                if(adapter.isActive)
                {
                    ManualSingal<string> singal = new ManualSingal<string>();
                    try
                    {
                        // BannerAdapter.Load updates that adapter's placement status before this
                        // callback fires, so IsBannerLoaded sees the new state right after a
                        // success.
                        adapter.Load(placementId,(err) =>
                        {
                            singal.SetResult(err);
                        });
                    }
                    catch(System.Exception e)
                    {
                        Debug.LogException(e);
                        singal.SetResult(e.Message);
                    }
                    if(string.IsNullOrEmpty(await singal))
                    {
                        _loadingBannerPlacements.Remove(placementId);
                        loadSingal.SetResult(null);
                        LogUtil.LogFormat("Load Banner success :{0}",placementId);
                        return null;
                    }
                    else
                    {
                        // Failures are logged as warnings regardless of the logging switch, since
                        // Warn is not gated.
                        LogUtil.Warn(string.Format("{0} load banner failed. try next adapter",adapter));
                    }
                }
            }
            _loadingBannerPlacements.Remove(placementId);
            var error = "load banner failed";
            loadSingal.SetResult(error);
            return error;
        }

        /// <summary>
        /// Callback form of LoadBannerAsync; completeAction receives null on success or the error
        /// text.
        /// </summary>
        public static async void LoadBanner(string placementId,UnityAction<string> completeAction)
        {
            var error = await LoadBannerAsync(placementId);
            completeAction(error);
        }

        /// <summary>
        /// A placement counts as loaded if any active adapter holds it as Loaded; inactive adapters
        /// are ignored even if they loaded it earlier.
        /// </summary>
        public static bool IsBannerLoaded(string placementId)
        {
            foreach(var kvp in _bannerAdapterDict)
            {
                var adapter = kvp.Value;
                if(adapter.isActive)
                {
                    if(adapter.GetPlacementStatus(placementId) == PlacementStatus.Loaded)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks every adapter, active or not, because deactivating an adapter does not hide its
        /// banners.
        /// </summary>
        public static bool IsBannerVisible(string placementId)
        {
            foreach(var kvp in _bannerAdapterDict)
            {
                var adapter = kvp.Value;
                if(adapter.IsVisible(placementId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing if any adapter already shows the placement; otherwise the first active
        /// adapter holding it as Loaded shows it, and if none does the call is ignored without a
        /// message.
        /// </summary>
        public static void ShowBanner(string placementId)
        {
            if(IsBannerVisible(placementId))
            {
                return;
            }
            foreach(var kvp in _bannerAdapterDict)
            {
                var adapter = kvp.Value;
                if(adapter.isActive && adapter.GetPlacementStatus(placementId) == PlacementStatus.Loaded)
                {
                    LogUtil.LogFormat("Show Banner,placement = {0}",placementId);
                    adapter.Show(placementId);
                    return;
                }
            }
        }

        /// <summary>
        /// Hides the placement on every adapter that shows it, inactive ones included, so a banner
        /// shown before deactivation can still be removed.
        /// </summary>
        public static void HideBanner(string placementId)
        {
            foreach(var kvp in _bannerAdapterDict)
            {
                var adapter = kvp.Value;
                if(adapter.IsVisible(placementId))
                {
                    LogUtil.LogFormat("Hide Banner,placement = {0}",placementId);
                    adapter.Hide(placementId);
                }
            }
        }

        /// <summary>
        /// Interstitial adapters by concrete type, following the same create-once, activate-many
        /// pattern as the rewarded video registry.
        /// </summary>
        private static Dictionary<System.Type,InterstAdapter> _interstAdapterDict = new Dictionary<System.Type, InterstAdapter>();
        public static void ActiveInterstAdapter<T>() where T:InterstAdapter
        {
            var type = typeof(T);
            T adapter = null;
            if(_interstAdapterDict.ContainsKey(type) == false)
            {
                adapter = System.Activator.CreateInstance(typeof(T)) as T;
                adapter.Initialize();
                _interstAdapterDict.Add(type,adapter);
            }
            else
            {
                adapter = _interstAdapterDict[type] as T;
            }
            adapter.Active();
            if(LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("ActiveInterstAdapter: {0}",typeof(T));
            }
        }

        public static void DeactiveInterstAdapter<T>() where T:InterstAdapter
        {
            var type = typeof(T);
            if(_interstAdapterDict.ContainsKey(type) == false)
            {
                return;
            }
            _interstAdapterDict[type].Deactive();
            if(LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("DeactiveInterstAdapter: {0}",typeof(T));
            }
        }
        
        /// <summary>
        /// Pending interstitial loads keyed by placement id, present only while a load runs.
        /// </summary>
        private static Dictionary<string,ManualSingal<string>> _loadingInterstPlacements = new Dictionary<string, ManualSingal<string>>();

        /// <summary>
        /// Same sequential fallback as LoadRewardVideoAsync, but adapter error strings are printed
        /// when logging is on and no separate line marks the switch to the next adapter. Returns
        /// null or "load interst failed".
        /// </summary>
        public static async Task<string> LoadInterstAsync(string placementId)
        {
            if(LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("LoadInterst,placementId = {0}",placementId);
            }
            if(_loadingInterstPlacements.ContainsKey(placementId))
            {
                return await _loadingInterstPlacements[placementId];
            }
            var loadSingal = new ManualSingal<string>();
            _loadingInterstPlacements.Add(placementId,loadSingal);
            var it = _interstAdapterDict.GetEnumerator();
            while(it.MoveNext())
            {
                var adapter = it.Current.Value;
                if(adapter.isActive)
                {
                    ManualSingal<string> singal = new ManualSingal<string>();
                    try
                    {

                        // Normalizes the callback: a non-empty error passes through, while null
                        // and empty both become null.
                        adapter.Load(placementId,(err) =>
                        {
                            if(string.IsNullOrEmpty(err) == false)
                            {
                                if(LogUtil.isLogEnable)
                                {
                                    LogUtil.Log(err);
                                }
                                singal.SetResult(err);
                            }
                            else
                            {
                                singal.SetResult(null);
                            }
                        });
                    }
                    catch(System.Exception e)
                    {
                        Debug.LogException(e);
                        singal.SetResult(e.Message);
                    }
                    // A null or empty result ends the search; otherwise the loop moves to the next
                    // active adapter.
                    if(string.IsNullOrEmpty(await singal))
                    {
                        _loadingInterstPlacements.Remove(placementId);
                        LogUtil.LogFormat("load interst success : "+placementId);
                        loadSingal.SetResult(null);
                        return null;
                    }
                }
            }
            var error = "load interst failed";
            _loadingInterstPlacements.Remove(placementId);
            loadSingal.SetResult(error);
            return error;
        }

        
        /// <summary>
        /// Callback form of LoadInterstAsync; the finally block calls onComplete whether or not the
        /// await threw, passing null or the error text.
        /// </summary>
        public static async void LoadInterst(string placementId,UnityAction<string> onComplete)
        {
            string error = null;
            try
            {
                error = await LoadInterstAsync(placementId);
            }
            catch(System.Exception e)
            {
                error = e.Message;
            }
            finally
            {
                onComplete(error);
            }
        }

        /// <summary>
        /// Returns true once the first active, ready adapter has been asked to show, and false if
        /// none was ready; exceptions from IsReady or Show are logged and the next adapter is
        /// tried.
        /// </summary>
        public static bool ShowInterst(string placementId)
        {
            if(LogUtil.isLogEnable)
            {
                LogUtil.LogFormat("ShowInterst,placementId = {0}",placementId);
            }
            foreach(var kvp in _interstAdapterDict)
            {
                var adapter = kvp.Value;
                try
                {
                    if(adapter.isActive && adapter.IsReady(placementId))
                    {
                        if(LogUtil.isLogEnable)
                        {
                            LogUtil.LogFormat("ShowInterst: {0}",adapter.GetType().Name);
                        }
                        adapter.Show(placementId);
                        return true;
                    }
                }
                catch(System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            LogUtil.Warn("ShowInterst failed");
            return false;
        }

        /// <summary>
        /// True when any active adapter reports ready for the placement; checks run in the same
        /// order ShowInterst uses.
        /// </summary>
        public static bool IsInterstReady(string placementId)
        {
            foreach(var kvp in _interstAdapterDict)
            {
                var adapter = kvp.Value;
                if(adapter.isActive && adapter.IsReady(placementId))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
