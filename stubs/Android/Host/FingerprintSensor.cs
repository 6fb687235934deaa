// Part of the phone stand-in: the phone's fingerprint sensor. BiometricPrompt and
// FingerprintManagerCompat open a session; the phone reports what the finger did (ok, fail,
// cancel = the prompt's negative button); the system ends a session when the app goes to the
// background, as Android does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AndroidHost
{
    public enum FingerReading
    {
        Ok,
        Fail,
        Cancel
    }

    public static class FingerprintSensor
    {
        private static readonly List<Session> Sessions = new List<Session>();

        public static bool IsListening
        {
            get
            {
                lock (Sessions)
                    return Sessions.Count > 0;
            }
        }

        /// <summary>What the screen shows of the waiting prompt, or null.</summary>
        public static string Display
        {
            get
            {
                lock (Sessions)
                    return Sessions.LastOrDefault()?.Display;
            }
        }

        internal static string NegativeText
        {
            get
            {
                lock (Sessions)
                    return Sessions.LastOrDefault()?.NegativeText;
            }
        }

        /// <summary>Reports a finger to the waiting prompt.</summary>
        public static void Report(FingerReading reading)
        {
            Session session;
            lock (Sessions)
                session = Sessions.LastOrDefault();
            if (session == null)
                throw new PhoneException("The fingerprint sensor is not listening.");
            session.Report(reading);
        }

        internal static void Start(Session session)
        {
            lock (Sessions)
                Sessions.Add(session);
            UiThread.NoteUserWait();
        }

        /// <summary>The app left the screen: every session is cancelled.</summary>
        internal static void CancelAll()
        {
            Session[] all;
            lock (Sessions)
                all = Sessions.ToArray();
            foreach (var session in all)
                session.Cancel();
        }

        internal sealed class Session
        {
            private readonly Action<FingerReading> report;
            private readonly Action canceled;

            internal Session(string display, string negativeText, Action<FingerReading> report, Action canceled)
            {
                Display = display;
                NegativeText = negativeText;
                this.report = report;
                this.canceled = canceled;
            }

            internal string Display { get; }
            internal string NegativeText { get; }

            internal void Report(FingerReading reading) => report(reading);

            internal bool End()
            {
                lock (Sessions)
                    return Sessions.Remove(this);
            }

            internal void Cancel()
            {
                if (End())
                    canceled();
            }
        }
    }
}
