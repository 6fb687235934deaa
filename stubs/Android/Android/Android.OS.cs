// Stands in for Android.OS (Mono.Android): the OS version (Android 10, API 29), cancellation
// signals, bundles, file descriptors handed to print adapters, and Handler/Environment as types.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30
    }

    public sealed class Build
    {
        public sealed class VERSION
        {
            /// <summary>The phone runs Android 10 (API 29).</summary>
            public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.Q;
        }
    }

    public sealed class CancellationSignal : Java.Lang.Object
    {
        private readonly List<Action> listeners = new List<Action>();

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            Action[] toRun;
            lock (listeners)
            {
                if (IsCanceled)
                    return;
                IsCanceled = true;
                toRun = listeners.ToArray();
                listeners.Clear();
            }
            foreach (var listener in toRun)
                listener();
        }

        /// <summary>What the OS registers to learn of a cancel (Android's SetOnCancelListener).</summary>
        internal void OnCancel(Action listener)
        {
            lock (listeners)
            {
                if (!IsCanceled)
                {
                    listeners.Add(listener);
                    return;
                }
            }
            listener();
        }
    }

    /// <summary>
    /// Empty here, so nothing can be stored, unlike Android's Bundle, which holds key-value pairs.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
    }

    /// <summary>
    /// Has no members here, so nothing can be posted to run later, unlike Android's Handler.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
    }

    public static class Environment
    {
    }

    /// <summary>An open file handed to a print adapter's OnWrite.</summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        private readonly Stream stream;

        internal ParcelFileDescriptor(Stream stream)
        {
            this.stream = stream;
            FileDescriptor = new Java.IO.FileDescriptor(stream);
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                stream.Dispose();
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uriString;

        private Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => uriString;
    }
}
