// MS.Async replacement, written from XAds's calls: a signal that several awaiters await for one result, and
// the awaitable that continues on Unity's main thread.
namespace MS.Async
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    public class ManualSingal<T>
    {
        private readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>();

        public void SetResult(T result)
        {
            _source.SetResult(result);
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return _source.Task.GetAwaiter();
        }
    }

    public struct UnityThread
    {
        public Awaiter GetAwaiter()
        {
            return new Awaiter();
        }

        // every call under these stand-ins already runs on the game's main thread: continue at once
        public struct Awaiter : INotifyCompletion
        {
            public bool IsCompleted
            {
                get { return true; }
            }

            public void OnCompleted(Action continuation)
            {
                continuation();
            }

            public void GetResult()
            {
            }
        }
    }
}
