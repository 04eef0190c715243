// Unity engine stand-in: the Android bridge, over a small model of the Java side that AndroidNativeUtil
// reaches: UnityPlayer's current activity, its window, decor view and root view, and runOnUiThread.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        private const string Activity = "com.unity3d.player.UnityPlayerActivity";

        // "<class>.<member>" -> the class of the Java object that it returns
        private static readonly Dictionary<string, string> _members = new Dictionary<string, string>
        {
            { "com.unity3d.player.UnityPlayer.currentActivity", Activity },
            { Activity + ".getWindow", "com.android.internal.policy.PhoneWindow" },
            { "com.android.internal.policy.PhoneWindow.getDecorView", "com.android.internal.policy.DecorView" },
            { "com.android.internal.policy.DecorView.getRootView", "com.android.internal.policy.DecorView" }
        };

        private readonly string _className;
        private bool _disposed;

        internal AndroidJavaObject(string className)
        {
            _className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            CheckNotDisposed();
            // The runnable runs at once on the calling thread, where Android queues it for the UI
            // thread; any other call throws.
            if(_className != Activity || methodName != "runOnUiThread")
            {
                throw new MissingMethodException(_className, methodName);
            }
            ((AndroidJavaRunnable)args[0])();
        }

        public T Call<T>(string methodName, params object[] args)
        {
            // Arguments are ignored; only the members in the table resolve.
            return (T)(object)Reach(methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)Reach(fieldName);
        }

        private AndroidJavaObject Reach(string member)
        {
            CheckNotDisposed();
            string className;
            if(!_members.TryGetValue(_className + "." + member, out className))
            {
                throw new MissingMemberException(_className, member);
            }
            return new AndroidJavaObject(className);
        }

        private void CheckNotDisposed()
        {
            if(_disposed)
            {
                throw new ObjectDisposedException(_className);
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
