/*
 * Lazily resolves one settings object per type: first a Resources asset named after the type, e.g.
 * "MediationSetting", else an unsaved in-memory instance holding the field defaults, cached in a
 * static that each closed generic type has separately.
 */
namespace XAds.Mediation
{
    using UnityEngine;

    [System.Serializable]
    public class BaseAdModuleSetting<T> : ScriptableObject where T:ScriptableObject
    {
        private static T _instance;
        public static T Instance
        {
            get {
                var name = typeof(T).Name;
                if(_instance == null)
                {
                    _instance = Resources.Load<T>(name);
                }
                if(_instance == null)
                {
                    _instance = CreateInstance<T>();
                }
                return _instance;
            }
        }
    }
}
