// Plain stand-in for the device side of Xamarin.Essentials (its netstandard build throws for these
// members): only the members the app calls. The theme and the network state are the phone's, so
// the phone console sets them; opening a URL writes one line to the phone's log ("log: ").
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        // The phone's system theme.
        public static AppTheme RequestedTheme { get; set; } = AppTheme.Light;
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public enum BrowserTitleMode
    {
        Show
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color PreferredToolbarColor { get; set; }
        public System.Drawing.Color PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        // The phone's browser always opens.
        public static Task<bool> OpenAsync(Uri url, BrowserLaunchOptions options)
        {
            Console.WriteLine("log: browser opened " + url);
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("log: browser opened " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        private static string text;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task SetTextAsync(string value)
        {
            text = value;
            Console.WriteLine("log: clipboard set: " + value);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    public static class Connectivity
    {
        // The phone's connection; the phone console switches it (network on/off).
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    // Android wiring that MainActivity calls. The stand-in has no platform state to set up, so
    // the activity, bundle and permission results (Android types) are taken as object.
    public static class Platform
    {
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
