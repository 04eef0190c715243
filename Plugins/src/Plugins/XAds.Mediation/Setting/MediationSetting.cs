/*
 * Exposes the logging switch as a static property backed by the shared settings Instance; it reads
 * true when no asset overrides the default.
 */
namespace XAds.Mediation
{
    [System.Serializable]
    public class MediationSetting : BaseAdModuleSetting<MediationSetting>
    {
        [UnityEngine.SerializeField]
        private bool _logEnable = true;
        public static bool logEnable {
            get {
                return Instance._logEnable;
            }
            set {
                Instance._logEnable = value;
            }
        }

    }
}
