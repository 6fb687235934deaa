// Stands in for Android.Webkit (Mono.Android): a WebView that loads pages as a browser does.
// file:// addresses are read from disk; http(s) addresses are fetched with a real GET, and each
// redirect is offered to the client's ShouldOverrideUrlLoading before it is followed; an address
// of another scheme is not fetched (the client is asked, then the load fails). The client hears
// OnPageFinished once per load, also after an error, as on a phone. It keeps the page's text,
// which its print adapter writes out. MimeTypeMap knows the common file types.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Print;
using AndroidHost;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public bool AllowFileAccess { get; set; } = true;
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        /// <summary>The page started loading (Android's OnPageStarted, without the favicon).</summary>
        internal virtual void PageStarted(WebView view, string url)
        {
        }

        /// <summary>The main page failed to load (Android's OnReceivedError).</summary>
        internal virtual void ReceivedError(WebView view, string url, string description)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        private const int MaxRedirects = 20;
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
        private WebViewClient client = new WebViewClient();
        private int loadNumber;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Title { get; private set; }

        /// <summary>The address of the page shown.</summary>
        public string Url { get; private set; }

        /// <summary>The text of the page shown.</summary>
        internal string Content { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client ?? new WebViewClient();
        }

        public void StopLoading()
        {
            loadNumber++;
        }

        public void LoadUrl(string url)
        {
            var load = ++loadNumber;
            UiThread.BeginWork();
            Task.Run(() => Navigate(load, url)).ContinueWith(_ => UiThread.EndWork());
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            // The mimeType, encoding and historyUrl arguments are not used, and data becomes the
            // page text whatever its type; Android decodes and renders data by its mimeType and
            // records historyUrl in the history.
            var load = ++loadNumber;
            UiThread.Post(() =>
            {
                if (load != loadNumber)
                    return;
                client.PageStarted(this, baseUrl);
                Show(baseUrl, data ?? string.Empty);
                client.OnPageFinished(this, baseUrl);
            });
        }

        public PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName)
        {
            return new WebViewPrintAdapter(this, documentName);
        }

        private async Task Navigate(int load, string url)
        {
            var address = url;
            await OnUi(() => client.PageStarted(this, address));
            for (var hop = 0; hop <= MaxRedirects; hop++)
            {
                if (load != loadNumber)
                    return;
                string text;
                try
                {
                    var uri = new Uri(address);
                    if (uri.IsFile)
                    {
                        text = File.ReadAllText(uri.LocalPath);
                    }
                    else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        if (!Phone.NetworkOn)
                            throw new IOException("net::ERR_INTERNET_DISCONNECTED");
                        using (var response = await Http.GetAsync(uri))
                        {
                            var location = response.Headers.Location;
                            if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && location != null)
                            {
                                var next = (location.IsAbsoluteUri ? location : new Uri(uri, location)).OriginalString;
                                var overridden = await OnUi(() =>
                                {
#pragma warning disable CS0618
                                    return load == loadNumber && client.ShouldOverrideUrlLoading(this, next);
#pragma warning restore CS0618
                                });
                                if (overridden || load != loadNumber)
                                    return;
                                address = next;
                                continue;
                            }
                            text = await response.Content.ReadAsStringAsync();
                        }
                    }
                    else
                    {
                        throw new IOException("net::ERR_UNKNOWN_URL_SCHEME");
                    }
                }
                catch (Exception ex)
                {
                    var description = ex is FileNotFoundException || ex is DirectoryNotFoundException ? "net::ERR_FILE_NOT_FOUND" : ex is HttpRequestException ? "net::ERR_CONNECTION_REFUSED" : ex.Message;
                    await OnUi(() =>
                    {
                        if (load != loadNumber)
                            return;
                        client.ReceivedError(this, address, description);
                        Show(address, "Webpage not available. " + address + " could not be loaded because: " + description);
                        client.OnPageFinished(this, address);
                    });
                    return;
                }
                await OnUi(() =>
                {
                    if (load != loadNumber)
                        return;
                    Show(address, text);
                    client.OnPageFinished(this, address);
                });
                return;
            }
            await OnUi(() =>
            {
                client.ReceivedError(this, address, "net::ERR_TOO_MANY_REDIRECTS");
                client.OnPageFinished(this, address);
            });
        }

        private void Show(string address, string text)
        {
            Url = address;
            Content = text;
            var title = Regex.Match(text, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : address;
        }

        private static Task OnUi(Action action) => OnUi(() => { action(); return true; });

        private static Task<T> OnUi<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiThread.Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                    throw;
                }
            });
            return done.Task;
        }

        /// <summary>Prints the page the web view shows.</summary>
        private sealed class WebViewPrintAdapter : PrintDocumentAdapter
        {
            private readonly WebView view;
            private readonly string documentName;

            public WebViewPrintAdapter(WebView view, string documentName)
            {
                this.view = view;
                this.documentName = documentName;
            }

            public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
            {
                if (cancellationSignal.IsCanceled)
                {
                    callback.OnLayoutCancelled();
                    return;
                }
                // Android's adapter passes documentName on as given; here ".html" is appended when
                // it has no extension, so "Report" becomes "Report.html" while "a.pdf" stays
                // "a.pdf".
                var name = string.IsNullOrEmpty(Path.GetExtension(documentName)) ? documentName + ".html" : documentName;
                callback.OnLayoutFinished(new PrintDocumentInfo.Builder(name).SetContentType(PrintContentType.Document).Build(), true);
            }

            public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
            {
                // Writes the page's raw text, where Android's WebView adapter writes a PDF of the
                // rendered page; the requested pages and the cancellation signal are ignored here,
                // and all pages are reported as written.
                var bytes = Encoding.UTF8.GetBytes(view.Content ?? string.Empty);
                using (var output = new Java.IO.FileOutputStream(destination.FileDescriptor))
                {
                    output.Write(bytes, 0, bytes.Length);
                }
                callback.OnWriteFinished(new[] { PageRange.AllPages });
            }
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        private MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>The extension of the URL's last path segment, or "" when there is none.</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return string.Empty;
            var path = url.Split('#')[0].Split('?')[0];
            var name = path.Substring(path.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            // The characters allowed differ from Android's check, which admits parentheses and %
            // but not ~; so "a%20b.pdf" gives "pdf" on Android and "" here, and "x~y.txt" gives
            // "txt" here and "" on Android.
            return dot >= 0 && Regex.IsMatch(name, @"^[A-Za-z0-9_\-\.~]+$") ? name.Substring(dot + 1) : string.Empty;
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            switch ((extension ?? string.Empty).ToLowerInvariant())
            {
                case "pdf": return "application/pdf";
                case "html":
                case "htm": return "text/html";
                case "txt": return "text/plain";
                case "xml": return "text/xml";
                case "png": return "image/png";
                case "jpg":
                case "jpeg": return "image/jpeg";
                case "gif": return "image/gif";
                default: return null;
            }
        }
    }
}
