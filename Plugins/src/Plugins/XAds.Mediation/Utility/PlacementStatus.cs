/*
 * Load state of one placement as tracked by BannerAdapter; Idle is the default.
 */
namespace XAds.Mediation
{
   public enum PlacementStatus
    {
        Idle,
        Pending,
        Loaded,
        Error
    }
}
