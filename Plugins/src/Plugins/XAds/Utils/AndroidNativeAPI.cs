/*
 * Gives static access to the current Android activity and its root view through Unity's Java
 * bridge, fetching each on first use and caching the reference for later calls. RunOnUiThread
 * posts a managed action to the Android UI thread through that activity, so these members work
 * only on an Android player.
 */
namespace XAds.Utils
{
    using UnityEngine;

    public class AndroidNativeUtil
    {
        private static AndroidJavaObject _activity;
        private static AndroidJavaObject _rootView;

        public static AndroidJavaObject activity
        {
            get {
                if(_activity == null)
                {
                    // The temporary class handle is disposed right away; only the activity object
                    // it returned is kept.
                    using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                        _activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");
                    }
                }
                return _activity;
            }
        }

        public static AndroidJavaObject rootView
        {
            get {
                if(_rootView == null)
                {
                    // Walks from window to decor view to root view, disposing the intermediate
                    // Java objects and keeping only the root view reference.
                    using (var window = activity.Call<AndroidJavaObject>("getWindow")) {

                        using (var decorView = window.Call<AndroidJavaObject>("getDecorView")) {
                            _rootView = decorView.Call<AndroidJavaObject>("getRootView");
                        }
                    }
                }
                return _rootView;
            }
        }

        public static void RunOnUiThread(System.Action action)
        {
            activity.Call("runOnUiThread",new AndroidJavaRunnable(() => { action.Invoke(); }));
        }
    }
}
