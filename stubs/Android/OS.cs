// Stand-in of Android.OS: the UI thread, bundles, window tokens and the process.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    /// <summary>
    /// The UI thread: one queue of actions. RunOnUiThread and broadcasts post to it; the phone
    /// stand-in (or a test) runs it with Loop on its own thread.
    /// </summary>
    public sealed class Looper
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; private set; } = new Looper();

        /// <summary>A new UI thread queue; activities made from now on post to it.</summary>
        public static void PrepareMainLooper() { MainLooper = new Looper(); }

        public void Post(Action action) { queue.Add(action); }

        /// <summary>Runs the queued actions until done holds; false when limit passes first.</summary>
        public bool Loop(Func<bool> done, TimeSpan limit)
        {
            DateTime end = limit == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + limit;
            while (!done())
            {
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }
                if (queue.TryTake(out Action action, 50))
                {
                    action();
                }
            }
            return true;
        }
    }

    public class Process
    {
        /// <summary>What ending the process does: the phone stand-in exits, a test may record it.</summary>
        public static Action<int> Kill = pid => Environment.Exit(0);

        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid) { Kill(pid); }
    }
}
