/*
 * Defines the base for interstitial adapters; unlike banners it keeps no per-placement state, so
 * Load and Show forward straight to the subclass hooks and readiness is whatever IsReady reports.
 * Active and Deactive call OnActive or OnDeactive only when the flag actually changes, so repeated
 * calls do nothing.
 */
namespace XAds.Mediation
{
    using UnityEngine.Events;


    public abstract class InterstAdapter
    {
        public bool isActive { get; private set; } = false;

        public abstract bool IsReady(string placementId);

        protected abstract void OnInitialize();
        protected abstract void OnActive();
        protected abstract void OnDeactive();
        protected abstract void OnRequestLoad(string placementId, UnityAction<string> onCompleted);
        protected abstract void OnRequestShow(string placementId);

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

        internal void Load(string placementId ,UnityAction<string> onCompleted)
        {
            OnRequestLoad(placementId,onCompleted);
        }

        internal void Show(string placementId)
        {
            OnRequestShow(placementId);
        }
    }
}
