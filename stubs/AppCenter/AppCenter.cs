// Plain stand-in for the Microsoft.AppCenter analytics and crash service (not served here):
// AppCenter.Start, Analytics.TrackEvent and Crashes.TrackError, the members the app calls. Each
// writes one line to the phone's log (standard output, prefixed "log: ").
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine("log: appcenter started " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine("log: analytics " + name + details);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.WriteLine("log: crash reported " + exception.GetType().Name + ": " + exception.Message);
        }
    }
}
