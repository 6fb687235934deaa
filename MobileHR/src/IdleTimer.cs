/*
 * Calls a registered callback once no ResetTimeout call has happened for 30 minutes. StartTimer
 * polls once a minute in an endless loop, and RegisterCallback sets the callback and starts a
 * fresh period. StartTimer is async void, so callers cannot await it or observe its failures.
 */
using System;
using System.Threading.Tasks;

namespace MobileHR
{
    public static class IdleTimer
    {
        private static TimeSpan IDLE_TIMEOUT_PERIOD = TimeSpan.FromMinutes(30);
        private static TimeSpan CHECK_TIMEOUT_FREQUENCY = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Until the first reset this holds DateTime.MinValue, so the first check would fire the
        /// callback.
        /// </summary>
        private static DateTime timeoutTime;
        public static volatile Func<Task> Callback;
        private static object timeoutLock = new object();

        public static void ResetTimeout()
        {
            lock (timeoutLock)
            {
                timeoutTime = DateTime.Now.Add(IDLE_TIMEOUT_PERIOD);
            }
        }

        public async static void StartTimer()
        {
            while (true)
            {
                await Task.Delay(CHECK_TIMEOUT_FREQUENCY);

                lock (timeoutLock)
                {
                    // Because the check runs only once a minute, the callback can fire up to about
                    // 31 minutes after the last reset.
                    if (DateTime.Now < timeoutTime)
                    {
                        continue;
                    }

                    timeoutTime = DateTime.Now.Add(IDLE_TIMEOUT_PERIOD); //EXTEND TIMEOUT IN CASE SOME INTERNAL LOGIC CREATES MULTIPLE CALLBACKS
                }

                // The callback runs outside the lock, and its exceptions are swallowed so the
                // polling loop keeps going.
                try
                {
                    var response = Callback?.Invoke();
                    if (response != null)
                    {
                        await response;
                    }
                }
                catch
                {
                }
            }
        }

        public static void RegisterCallback(Func<Task> operation)
        {
            Callback = operation;

            ResetTimeout();
        }
    }
}
