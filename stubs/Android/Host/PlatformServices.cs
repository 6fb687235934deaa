// Part of the phone stand-in: what Xamarin.Forms.Platform.Android gives Forms core on a phone,
// for a headless screen: the platform services (RuntimePlatform "Android", the UI thread, timers
// on the phone's clock, a ticker that finishes animations), the device's screen, the system
// styles, and Application.Properties kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !UiThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always light; Xamarin's Android services read the night mode from the device's
        /// configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            var response = await Http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FormsStore();

        /// <summary>
        /// The address is only logged; on a phone this starts an activity that opens it.
        /// </summary>
        public void OpenUriAction(Uri uri) => PhoneLog.Write("browser opened " + uri);

        public void QuitApplication() => Phone.Activity?.Finish();

        public void StartTimer(TimeSpan interval, Func<bool> callback) => UiThread.StartTimer(interval, callback);

        /// <summary>A rough size: about 8 units a character, 20 a line.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? string.Empty;
            // Xamarin measures the native view; here the width is 8 units a character, at least 40
            // and capped by the width constraint (360 when unbounded), and the height is always
            // 40, e.g. "Sign in" (7 characters) gives 56 x 40.
            var width = Math.Min(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, Math.Max(8 * text.Length, 40));
            return new SizeRequest(new Size(width, 40));
        }

        /// <summary>Animations finish on the next turn of the UI queue.</summary>
        private sealed class PhoneTicker : Ticker
        {
            private bool enabled;

            protected override void EnableTimer()
            {
                enabled = true;
                UiThread.Post(Tick);
            }

            protected override void DisableTimer()
            {
                enabled = false;
            }

            private void Tick()
            {
                if (!enabled)
                    return;
                // Xamarin's Android ticker steps animations on display frames; this one calls
                // SendFinish, so each running animation jumps to its end on the next pass of the
                // UI queue, and Tick posts itself again while the ticker stays enabled.
                SendFinish();
                if (enabled)
                    UiThread.Post(Tick);
            }
        }

        /// <summary>Forms' image cache, in the folder ".forms" of the app-data folder.</summary>
        private sealed class FormsStore : IIsolatedStorageFile
        {
            private static string Root
            {
                get
                {
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ".forms");
                    Directory.CreateDirectory(path);
                    return path;
                }
            }

            private static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>A phone screen: 411 x 731 units at 2.625 pixels a unit, upright; a tablet's: 1280 x 800 units at 2 pixels a unit, on its side.</summary>
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => Phone.Tablet ? new Size(2560, 1600) : new Size(1080, 1920);
        public override Size ScaledScreenSize => Phone.Tablet ? new Size(1280, 800) : new Size(411, 731);
        public override double ScalingFactor => Phone.Tablet ? 2 : 2.625;
    }

    /// <summary>The system styles Forms names in Device.Styles, with Android's text sizes.</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(24);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(14);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        private static Style LabelStyle(double fontSize)
        {
            return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
        }
    }

    /// <summary>Application.Properties, kept for the life of the process.</summary>
    internal sealed class PropertiesDeserializer : IDeserializer
    {
        /// <summary>
        /// Xamarin writes Application.Properties to a file in the app's isolated storage; here they
        /// live only in this static dictionary, copied on each save and load, and are gone when the
        /// process ends.
        /// </summary>
        private static IDictionary<string, object> saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }
}
