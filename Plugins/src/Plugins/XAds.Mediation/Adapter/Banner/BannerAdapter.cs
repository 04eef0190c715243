/*
 * Tracks banner state per placement on top of a platform-specific subclass: the base class records
 * load status and visibility, and the subclass only performs the actual load, show and hide
 * through the On* hooks. XAdMediation creates one instance per concrete type, calls Initialize
 * once, then toggles it with Active and Deactive and routes Load, Show and Hide through it. A
 * placement must finish loading before Show has any effect, and Hide only acts on placements that
 * were shown.
 */
namespace XAds.Mediation
{
    using System.Collections.Generic;
    using UnityEngine.Events;

    public abstract class BannerAdapter
    {
        /// <summary>
        /// Load status per placement id; ids never loaded are absent and read as Idle through
        /// GetPlacementStatus.
        /// </summary>
        private Dictionary<string, PlacementStatus> _placementStatus = new Dictionary<string, PlacementStatus>();
        /// <summary>
        /// Placement ids currently shown by this adapter; Show adds them and Hide removes them, so
        /// each id appears at most once.
        /// </summary>
        private HashSet<string> _visiblePlacements = new HashSet<string>();

        public bool isActive { get; private set; } = false;

        protected abstract void OnInitialize();
        protected abstract void OnRequestLoad(string placementId, UnityAction<string> completeAction);
        protected abstract void OnRequestShow(string placementId);
        protected abstract void OnRequestHide(string placementId);

        public abstract bool IsReady(string placementId);

        internal void Initialize()
        {
            OnInitialize();
        }

        /// <summary>
        /// Only flips the flag; there is no hook here to notify the subclass, so activation alone
        /// changes nothing on screen.
        /// </summary>
        internal void Active()
        {
            if(isActive)
            {
                return;
            }
            isActive = true;
        }

        internal void Deactive()
        {
            if(!isActive)
            {
                return;
            }
            isActive = false;
        }

        public bool IsVisible(string placementId)
        {
            return _visiblePlacements.Contains(placementId);
        }

        private void SetVisible(string placementId,bool visible)
        {
            if(visible && _visiblePlacements.Contains(placementId) == false)
            {
                _visiblePlacements.Add(placementId);
            }
            else if( visible == false && _visiblePlacements.Contains(placementId))
            {
                _visiblePlacements.Remove(placementId);
            }
        }

        private void SetPlacementStatus(string placementId,PlacementStatus status)
        {
            if(_placementStatus.ContainsKey(placementId))
            {
                _placementStatus[placementId] = status;
            }
            else
            {
                _placementStatus.Add(placementId,status);
            }
        }

        public PlacementStatus GetPlacementStatus(string placementId)
        {
            if(_placementStatus.ContainsKey(placementId) == false)
            {
                return PlacementStatus.Idle;
            }
            return _placementStatus[placementId];
        }

        internal void Load(string placementId,UnityAction<string> completeAction)
        {
            // A second Load while one is pending fails at once with an error string and leaves the
            // running request alone, whose callback still decides the final status.
            if(GetPlacementStatus(placementId) == PlacementStatus.Pending)
            {
                completeAction(string.Format("placement {0} is in load pending,duplicate load.",placementId));
                return;
            }
            SetPlacementStatus(placementId,PlacementStatus.Pending);
            // Status becomes Loaded only for a null or empty error; any other string, e.g. "no
            // fill", sets Error, and completeAction receives the string unchanged.
            OnRequestLoad(placementId,(err) =>
            {
                if(string.IsNullOrEmpty(err))
                {
                    SetPlacementStatus(placementId,PlacementStatus.Loaded);
                }
                else
                {
                    SetPlacementStatus(placementId,PlacementStatus.Error);
                }
                completeAction(err);
            });
        }

        internal void Show(string placementId)
        {
            // Showing is refused silently unless the placement is Loaded; the status stays Loaded
            // after showing, so a Show after Hide works without reloading.
            if(GetPlacementStatus(placementId) == PlacementStatus.Loaded)
            {
                SetVisible(placementId,true);
                OnRequestShow(placementId);
            }
        }

        internal void Hide(string placementId)
        {
            if(IsVisible(placementId) )
            {
                SetVisible(placementId,false);
                OnRequestHide(placementId);
            }
        }
    }
}
