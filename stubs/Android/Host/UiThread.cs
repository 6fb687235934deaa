// Part of the phone stand-in: the app's UI thread (Android's main looper). Work is queued and run
// by whichever thread pumps (the phone console's, or a test's); while it pumps, a
// SynchronizationContext that posts back to the queue is current, so awaits in UI code resume on
// the UI thread. Forms timers run on a clock the phone advances ("wait S"). Settle pumps until
// the app has nothing left to do soon: no queued work, no web request in flight, no short async
// handler still running (one that waits for a dialog or the fingerprint sensor is not "soon").
// An exception that escapes UI work is an app crash; Settle reports it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Java.Util.Concurrent;

namespace AndroidHost
{
    public static class UiThread
    {
        private static readonly object Gate = new object();
        private static readonly Queue<Action> Queue = new Queue<Action>();
        private static readonly List<Timer> Timers = new List<Timer>();
        private static readonly List<(UiContext Context, long Start)> Operations = new List<(UiContext, long)>();
        private static readonly List<Exception> Crashes = new List<Exception>();
        private static readonly Stopwatch RealTime = Stopwatch.StartNew();
        private static Thread pumpThread;
        private static int depth;
        private static int work;
        private static long userWaitMark = -1;
        private static bool ranSomething;

        /// <summary>How long an async handler may run and still count as work that ends soon.</summary>
        public static TimeSpan ShortWork { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>How long Settle waits for more work before it calls the app settled.</summary>
        public static TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(150);

        /// <summary>The phone's clock for Forms timers; it moves only when the phone waits.</summary>
        public static TimeSpan Clock { get; private set; }

        internal static IExecutor Executor { get; } = new MainExecutor();

        /// <summary>Runs after queued work has drained (the Forms host syncs the screen there).</summary>
        internal static event Action Drained;

        /// <summary>True on the thread that is pumping the UI queue.</summary>
        public static bool IsCurrent => depth > 0 && Thread.CurrentThread == pumpThread;

        public static void Post(Action action)
        {
            lock (Gate)
            {
                Queue.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Runs the queued work, and the work it queues, until the queue is empty.</summary>
        public static void RunPending()
        {
            using (Enter())
            {
                while (true)
                {
                    Action next = null;
                    lock (Gate)
                    {
                        if (Queue.Count > 0)
                            next = Queue.Dequeue();
                    }
                    if (next != null)
                    {
                        ranSomething = true;
                        Execute(next);
                        continue;
                    }
                    if (!ranSomething)
                        break;
                    ranSomething = false;
                    Execute(() => Drained?.Invoke());
                }
            }
        }

        /// <summary>Runs func on the UI thread after the queued work, then the work it queued; its exception goes to the caller.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            RunPending();
            T result;
            using (Enter())
            {
                ranSomething = true;
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                result = func();
            }
            RunPending();
            return result;
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Pumps until the app is quiet, then throws the first crash, if any.</summary>
        public static void Settle(TimeSpan? timeout = null)
        {
            var limit = Stopwatch.StartNew();
            var max = timeout ?? TimeSpan.FromSeconds(60);
            while (true)
            {
                RunPending();
                if (Busy && limit.Elapsed < max)
                {
                    WaitForWork(TimeSpan.FromMilliseconds(20));
                    continue;
                }
                if (!WaitForWork(QuietPeriod) && (!Busy || limit.Elapsed >= max))
                    break;
            }
            ThrowCrash();
        }

        /// <summary>Pumps for a span of real time.</summary>
        public static void Pump(TimeSpan span)
        {
            var limit = Stopwatch.StartNew();
            while (limit.Elapsed < span)
            {
                RunPending();
                var left = span - limit.Elapsed;
                if (left > TimeSpan.Zero)
                    WaitForWork(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
            RunPending();
        }

        /// <summary>Moves the clock on, running each Forms timer as it comes due.</summary>
        public static void AdvanceTime(TimeSpan span)
        {
            var target = Clock + span;
            while (true)
            {
                Timer due;
                lock (Gate)
                    due = Timers.Where(t => t.Due <= target).OrderBy(t => t.Due).FirstOrDefault();
                if (due == null)
                    break;
                Clock = due.Due;
                Post(() =>
                {
                    var again = false;
                    try
                    {
                        again = due.Callback();
                    }
                    finally
                    {
                        lock (Gate)
                        {
                            if (again)
                                due.Due = Clock + due.Interval;
                            else
                                Timers.Remove(due);
                        }
                    }
                });
                RunPending();
            }
            Clock = target;
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (interval <= TimeSpan.Zero)
                interval = TimeSpan.FromMilliseconds(1);
            lock (Gate)
                Timers.Add(new Timer { Due = Clock + interval, Interval = interval, Callback = callback });
        }

        /// <summary>Work outside the queue whose result will be posted back (a page load).</summary>
        internal static void BeginWork() => Interlocked.Increment(ref work);

        internal static void EndWork()
        {
            Interlocked.Decrement(ref work);
            lock (Gate)
                Monitor.PulseAll(Gate);
        }

        /// <summary>The app now waits for the user (a dialog or the sensor): handlers already running are waiting too.</summary>
        internal static void NoteUserWait()
        {
            Interlocked.Exchange(ref userWaitMark, RealTime.ElapsedTicks);
        }

        /// <summary>The user answered: handlers that waited for it run again, and count as work that ends soon.</summary>
        internal static void NoteUserAnswer()
        {
            lock (Gate)
                for (var i = 0; i < Operations.Count; i++)
                    Operations[i] = (Operations[i].Context, RealTime.ElapsedTicks);
        }

        /// <summary>Forgets timers, queued work and crashes: a new app process.</summary>
        internal static void Reset()
        {
            lock (Gate)
            {
                Queue.Clear();
                Timers.Clear();
                Operations.Clear();
                Crashes.Clear();
            }
            Clock = TimeSpan.Zero;
        }

        private static bool Busy
        {
            get
            {
                if (Volatile.Read(ref work) > 0 || HttpWatch.InFlight > 0)
                    return true;
                var now = RealTime.ElapsedTicks;
                var shortTicks = (long)(ShortWork.TotalSeconds * Stopwatch.Frequency);
                var mark = Interlocked.Read(ref userWaitMark);
                lock (Gate)
                    return Operations.Any(o => o.Start > mark && now - o.Start < shortTicks);
            }
        }

        private static bool WaitForWork(TimeSpan timeout)
        {
            lock (Gate)
            {
                if (Queue.Count > 0)
                    return true;
                Monitor.Wait(Gate, timeout);
                return Queue.Count > 0;
            }
        }

        /// <summary>Each piece of work runs with its own context, so an async handler's end is matched to its start.</summary>
        private static void Execute(Action action)
        {
            try
            {
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                action();
            }
            catch (Exception ex)
            {
                lock (Gate)
                    Crashes.Add(ex);
            }
        }

        private static void ThrowCrash()
        {
            Exception crash;
            lock (Gate)
            {
                crash = Crashes.FirstOrDefault();
                Crashes.Clear();
            }
            if (crash != null)
                throw new AppCrashException(crash);
        }

        private static IDisposable Enter()
        {
            var previousThread = pumpThread;
            var previousContext = SynchronizationContext.Current;
            pumpThread = Thread.CurrentThread;
            depth++;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            return new Exit(() =>
            {
                depth--;
                pumpThread = depth > 0 ? previousThread : null;
                SynchronizationContext.SetSynchronizationContext(previousContext);
            });
        }

        private sealed class Exit : IDisposable
        {
            private readonly Action action;

            public Exit(Action action)
            {
                this.action = action;
            }

            public void Dispose() => action();
        }

        private sealed class Timer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        private sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent)
                    d(state);
                else
                    UiThread.Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>An async void handler started.</summary>
            public override void OperationStarted()
            {
                lock (Gate)
                    Operations.Add((this, RealTime.ElapsedTicks));
            }

            public override void OperationCompleted()
            {
                lock (Gate)
                {
                    var index = Operations.FindLastIndex(o => o.Context == this);
                    if (index >= 0)
                        Operations.RemoveAt(index);
                }
            }
        }

        private sealed class MainExecutor : Java.Lang.Object, IExecutor
        {
        }

        /// <summary>Runs a callback on the executor: the main executor posts it to the UI thread.</summary>
        internal static void Run(this IExecutor executor, Action action)
        {
            if (executor is MainExecutor || executor == null)
                Post(action);
            else
                action();
        }
    }

    /// <summary>The app crashed: an exception escaped its UI work.</summary>
    public sealed class AppCrashException : Exception
    {
        public AppCrashException(Exception inner) : base("The app crashed: " + inner.GetType().FullName + ": " + inner.Message, inner)
        {
        }
    }

    /// <summary>The phone cannot do what it was asked (nothing to tap, no dialog to answer...).</summary>
    public sealed class PhoneException : Exception
    {
        public PhoneException(string message) : base(message)
        {
        }
    }

    /// <summary>The phone's log: one line each, on standard output as "log: ...".</summary>
    public static class PhoneLog
    {
        public static void Write(string line)
        {
            Console.WriteLine("log: " + line);
        }
    }
}
