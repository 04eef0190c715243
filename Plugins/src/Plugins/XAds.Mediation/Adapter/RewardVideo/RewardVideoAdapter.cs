/*
 * Defines the base for rewarded video adapters: XAdMediation keeps one per concrete type,
 * initializes it once, and switches it with Active and Deactive, which notify the subclass only on
 * a real state change. Loading and showing are forwarded unchanged to the subclass, which reports
 * load errors as a string, null or empty meaning success, and playback through the option's
 * callbacks.
 */
namespace XAds.Mediation
{
    using UnityEngine;
    using UnityEngine.Events;

    public abstract class RewardVideoAdapter
    {
        public enum RewardVideoShowResult
        {
            /// <summary>
            /// 播放失败
            /// </summary>
            Failed,
            /// <summary>
            /// 播放被跳过
            /// </summary>
            Skipped,
            /// <summary>
            /// 播放完成
            /// </summary>
            Finished
        }
        /// <summary>
        /// Callbacks passed to the subclass with each Show; XAdMediation itself also calls
        /// onComplete with Failed when no active adapter is ready, so that result does not always
        /// come from a subclass.
        /// </summary>
        public class RewardVideoShowOption
        {
            public UnityAction<RewardVideoShowResult> onComplete;
            public UnityAction onShowBegin;
        }

        public bool isActive { get; private set; } = false;

        /// <summary>
        /// Load state is left entirely to the subclass; the base class keeps no per-placement
        /// record for this format.
        /// </summary>
        public abstract bool IsLoading(string placementId);

        public abstract bool IsReady(string placementId);

        protected abstract void OnActive();

        protected abstract void OnDeactive();

        protected abstract void OnInitialize();

        protected abstract void OnRequestLoad(string placementId, UnityAction<string> completeAction);

        protected abstract void OnRequestShow(string placementId, RewardVideoShowOption option);

        internal void Initialize()
        {
            OnInitialize();
        }

        internal void Active()
        {
            if(isActive)
            {
                return;
            }
            isActive = true;
            OnActive();
        }
        internal void Deactive()
        {
            if(!isActive)
            {
                return;
            }
            isActive = false;
            OnDeactive();
        }

        internal void Load(string placementId,UnityAction<string> completeAction)
        {
            OnRequestLoad(placementId,completeAction);
        }

        internal void Show(string placementId,RewardVideoShowOption option)
        {
            OnRequestShow(placementId,option);
        }
    }
}
