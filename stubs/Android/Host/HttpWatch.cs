// Part of the phone stand-in: counts the app's HTTP requests in flight (through .NET's
// HttpClient diagnostics), so that the phone waits for their answers before it calls the app
// settled.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidHost
{
    internal static class HttpWatch
    {
        private const string ListenerName = "HttpHandlerDiagnosticListener";
        private const string RequestEvent = "System.Net.Http.Request";
        private const string ResponseEvent = "System.Net.Http.Response";
        private static int inFlight;
        private static int started;

        internal static int InFlight
        {
            get
            {
                Start();
                return Volatile.Read(ref inFlight);
            }
        }

        internal static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 0)
                DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());
        }

        private sealed class ListenerObserver : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == ListenerName)
                    listener.Subscribe(new EventObserver(), name => name == RequestEvent || name == ResponseEvent);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        private sealed class EventObserver : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == RequestEvent)
                    Interlocked.Increment(ref inFlight);
                else if (value.Key == ResponseEvent)
                    Interlocked.Decrement(ref inFlight);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
