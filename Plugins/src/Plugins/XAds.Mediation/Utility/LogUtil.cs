/*
 * Wraps Unity's console logging: Log and LogFormat print only while MediationSetting.logEnable is
 * true, and LogFormat prefixes "[XAds]" to the format, whereas Warn and Error always print
 * regardless of the switch.
 */
namespace XAds.Mediation
{ 
    using UnityEngine;

    public static class LogUtil
    {
        public static bool isLogEnable
        {
            get
            {
                return MediationSetting.logEnable;
            }
        }
        public static void Log(string msg)
        {
            if(isLogEnable)
             {
                Debug.Log(msg);
            }
        }

        public static void LogFormat(string msg,params object[] ps)
        {
            if(isLogEnable)
            {
                Debug.LogFormat("[XAds]"+msg,ps);
            }
        }

        public static void Warn(string msg)
        {
            Debug.LogWarning(msg);
        }

        public static void Error(string msg)
        {
            Debug.LogError(msg);
        }
    }
}
