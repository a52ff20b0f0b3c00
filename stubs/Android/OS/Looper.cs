// Stand-in for Android.OS.Looper and Handler: the main thread's message queue, which the host (or a test) pumps.
using System.Diagnostics;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static Looper mainLooper;

        private readonly object gate = new object();
        private readonly List<(long Due, long Order, Action Action)> queue = new List<(long, long, Action)>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private long order;

        private Looper(Thread thread)
        {
            Thread = thread;
            SynchronizationContext = new LooperSynchronizationContext(this);
        }

        public Thread Thread { get; }

        public SynchronizationContext SynchronizationContext { get; }

        /// <summary>The main looper; made on first use by the thread that asks, unless PrepareMainLooper ran.</summary>
        public static Looper MainLooper
        {
            get
            {
                // Android prepares the main looper itself. Here, whichever thread first reads
                // MainLooper becomes the main thread, and posted messages run only when that
                // thread pumps the queue.
                if (mainLooper == null)
                {
                    PrepareMainLooper();
                }
                return mainLooper;
            }
        }

        /// <summary>Makes the calling thread the main (UI) thread, with a fresh queue and a SynchronizationContext on it.</summary>
        public static void PrepareMainLooper()
        {
            // Calling this again replaces the main looper and drops its queued messages, where
            // Android throws because the main looper is already prepared.
            mainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(mainLooper.SynchronizationContext);
        }

        /// <summary>
        /// Only the main looper exists here, so every other thread gets null, even where Android
        /// would return a looper that thread had prepared.
        /// </summary>
        public static Looper MyLooper() => mainLooper != null && mainLooper.Thread == Thread.CurrentThread ? mainLooper : null;

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public void Post(Action action, long delayMillis = 0)
        {
            lock (gate)
            {
                queue.Add((clock.ElapsedMilliseconds + Math.Max(0, delayMillis), order++, action));
                Monitor.PulseAll(gate);
            }
        }

        public void RemoveAll() { lock (gate) { queue.Clear(); } }

        /// <summary>Runs every message that is due now, in order; returns how many ran.</summary>
        public int RunDue()
        {
            var ran = 0;
            while (TryTakeDue(out var action))
            {
                var previous = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
                try
                {
                    action();
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                }
                ran++;
            }
            return ran;
        }

        /// <summary>
        /// Runs messages until none has been due for <paramref name="quiet"/> (work on other threads, such as a web call, posts its
        /// continuation back within that time), or until <paramref name="limit"/> has passed. Messages due later stay queued.
        /// </summary>
        public void RunUntilIdle(TimeSpan? quiet = null, TimeSpan? limit = null)
        {
            var quietMillis = (long)(quiet ?? TimeSpan.FromMilliseconds(400)).TotalMilliseconds;
            var end = clock.ElapsedMilliseconds + (long)(limit ?? TimeSpan.FromSeconds(30)).TotalMilliseconds;
            var idleSince = clock.ElapsedMilliseconds;
            while (clock.ElapsedMilliseconds < end)
            {
                if (RunDue() > 0)
                {
                    idleSince = clock.ElapsedMilliseconds;
                    continue;
                }
                var idleEnd = Math.Min(idleSince + quietMillis, end);
                if (clock.ElapsedMilliseconds >= idleEnd)
                {
                    return;
                }
                Wait(idleEnd);
            }
        }

        /// <summary>Runs messages for the given time, as a user waiting would.</summary>
        public void RunFor(TimeSpan time)
        {
            var end = clock.ElapsedMilliseconds + (long)time.TotalMilliseconds;
            while (clock.ElapsedMilliseconds < end)
            {
                if (RunDue() == 0)
                {
                    Wait(end);
                }
            }
            RunDue();
        }

        /// <summary>Runs messages until the condition holds; false if it did not within the timeout.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var end = clock.ElapsedMilliseconds + (long)(timeout ?? TimeSpan.FromSeconds(20)).TotalMilliseconds;
            while (!condition())
            {
                if (clock.ElapsedMilliseconds >= end)
                {
                    return false;
                }
                if (RunDue() == 0)
                {
                    Wait(Math.Min(end, clock.ElapsedMilliseconds + 50));
                }
            }
            return true;
        }

        private bool TryTakeDue(out Action action)
        {
            lock (gate)
            {
                var now = clock.ElapsedMilliseconds;
                var index = -1;
                for (var i = 0; i < queue.Count; i++)
                {
                    if (queue[i].Due <= now && (index < 0 || queue[i].Due < queue[index].Due || (queue[i].Due == queue[index].Due && queue[i].Order < queue[index].Order)))
                    {
                        index = i;
                    }
                }
                action = index >= 0 ? queue[index].Action : null;
                if (index >= 0)
                {
                    queue.RemoveAt(index);
                }
                return action != null;
            }
        }

        private void Wait(long until)
        {
            lock (gate)
            {
                var now = clock.ElapsedMilliseconds;
                var next = queue.Count == 0 ? until : Math.Min(until, queue.Min(m => m.Due));
                if (next > now)
                {
                    Monitor.Wait(gate, TimeSpan.FromMilliseconds(next - now));
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                looper.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        /// <summary>
        /// Android's parameterless Handler uses the calling thread's looper and throws if there is
        /// none; this one always posts to the main looper.
        /// </summary>
        public Handler() : this(Looper.MainLooper) { }

        /// <summary>
        /// A null looper falls back to the main looper here, while Android's Handler throws on it.
        /// </summary>
        public Handler(Looper looper) { this.looper = looper ?? Looper.MainLooper; }

        public Looper Looper => looper;

        /// <summary>
        /// Posting always reports true here; Android reports false once the looper is quitting.
        /// </summary>
        public bool Post(Action action) { looper.Post(action); return true; }

        public bool Post(Java.Lang.IRunnable runnable) { looper.Post(runnable.Run); return true; }

        public bool PostDelayed(Action action, long delayMillis) { looper.Post(action, delayMillis); return true; }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) { looper.Post(runnable.Run, delayMillis); return true; }
    }
}
