/*
 * Prints HTML or PDF files through the Android print manager and returns the outcome as a string,
 * null when no error was recorded. PrintDocument picks a route by file extension. HTML is loaded
 * into an off-screen web view, and that view's own print adapter is wrapped so completion can be
 * awaited. PDF bytes are copied straight into the print output by a custom adapter. Each adapter
 * exposes a task that completes in OnFinish, when the print framework is done with the job, and
 * the caller awaits that task.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Print;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using Java.IO;
using MobileHR.Data;
using PrintAttributes = Android.Print.PrintAttributes;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(MobileHR.Droid.PrintService))]
namespace MobileHR.Droid
{
    public class PrintService : IPrintService
    {
        public async Task<string> PrintDocument(string document)
        {
            // The extension check ignores case because the path is lowercased first. Any other
            // extension returns a message and prints nothing.
            if(document.ToLower().EndsWith(".html"))
            {
                // The web view loads a URL, so the file path is given the file scheme first.
                return await PrintHtml("file://" + document);
            }
            else if(document.ToLower().EndsWith(".pdf"))
            {
                return await PrintPdf(document);
            }
            return "Unsupported document type";
        }

        private async Task<string> PrintPdf(string path)
        {
            var printManager = (PrintManager)MainActivity.Instance.GetSystemService(Activity.PrintService);

            var printAdapter = new PdfPrintDocumentAdapter(path);
            printManager.Print("Clinical Documents", printAdapter, new PrintAttributes.Builder().Build());

            return await printAdapter.Task;
        }

        private async Task<string> PrintHtml(string url)
        {
            // The web view is built from the application context and never placed in a window;
            // printing needs the page loaded first, which is why the client's task is awaited.
            WebView webView = new WebView(Application.Context);

            var client = new CdaWebViewClient();
            webView.SetWebViewClient(client);
            webView.LoadUrl(url);
            
            // Completes when the web view reports that the page has finished loading.
            var loaded = await client.Task;

            if(!loaded)
            {
                return "Failed to load document in WebView";
            }

            var printManager = (PrintManager)MainActivity.Instance.GetSystemService(Activity.PrintService);

            //See https://developer.android.com/reference/android/print/PrintDocumentAdapter.html
            var printAdapter = new PrintDocumentAdapterWrapper(webView.CreatePrintDocumentAdapter(webView.Title));
            printManager.Print("Clinical Documents", printAdapter, new PrintAttributes.Builder().Build());

            return await printAdapter.Task;
        }
    }

    /// <summary>
    /// Passes every print callback to the web view's adapter unchanged and adds a task that
    /// completes with null in OnFinish, so the caller can await the end of the print job.
    /// </summary>
    class PrintDocumentAdapterWrapper : PrintDocumentAdapter
    {
        private PrintDocumentAdapter inner;

        public Task<string?> Task {
            get { return taskCompletionSource.Task; }
        }
        private TaskCompletionSource<string?> taskCompletionSource = new TaskCompletionSource<string?>();

        public PrintDocumentAdapterWrapper(PrintDocumentAdapter inner)
        {
            this.inner = inner;
        }

        public override void OnStart()
        {
            inner.OnStart();
        }

        public override void OnFinish()
        {
            inner.OnFinish();

            taskCompletionSource.SetResult(null);
        }

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            inner.OnLayout(oldAttributes, newAttributes, cancellationSignal, callback, extras);
        }

        public override void OnWrite(PageRange[] pages, Android.OS.ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            inner.OnWrite(pages, destination, cancellationSignal, callback);
        }
    }

    /// <summary>
    /// Describes the PDF to the print framework as one document with no page count and streams the
    /// file as it is. A write error message is kept and handed out when the job finishes.
    /// </summary>
    class PdfPrintDocumentAdapter: PrintDocumentAdapter
    {
        private string? errorMessage;
        private string path;

        public Task<string?> Task
        {
            get { return taskCompletionSource.Task; }
        }
        private TaskCompletionSource<string?> taskCompletionSource = new TaskCompletionSource<string?>();

        public PdfPrintDocumentAdapter(string path)
        {
            this.path = path;
        }

        public override void OnFinish()
        {
            base.OnFinish();

            taskCompletionSource.SetResult(errorMessage);
        }

        public override void OnWrite(PageRange[] pages, Android.OS.ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            try
            {
                // Copies 1024 bytes at a time. At end of file Read returns -1, which also ends the
                // loop.
                using (var inStream = new FileInputStream(path))
                using (var outStream = new FileOutputStream(destination.FileDescriptor))
                {
                    var buffer = new byte[1024];
                    int size;
                    while ((size = inStream.Read(buffer)) > 0)
                    {
                        outStream.Write(buffer, 0, size);
                    }
                }
                // AllPages tells the framework the whole file was written, whatever ranges it
                // asked for.
                callback.OnWriteFinished(new PageRange[] { PageRange.AllPages });
            }
            catch (Exception e)
            {
                // The message is kept and given out from OnFinish. The print framework waits for a
                // write result, so it is told of the failure.
                errorMessage = e.Message;
                callback.OnWriteFailed(e.Message);
                cancellationSignal.Cancel();
            }
        }

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            if (cancellationSignal.IsCanceled)
            {
                callback.OnLayoutCancelled();
                return;
            }

            // The name is the text after the last slash. Example: "/docs/report.pdf" gives
            // "report.pdf". A path with no slash gives the whole path, because LastIndexOf returns
            // -1 and Substring starts at 0.
            string name = path.Substring(path.LastIndexOf('/') + 1);
            var info = new PrintDocumentInfo.Builder(name).SetContentType(PrintContentType.Document).Build();

            // Passing true marks the layout as changed, so the framework asks for a new write.
            callback.OnLayoutFinished(info, true);
        }
    }

    /// <summary>
    /// Reports through its task that the web view has finished loading a page.
    /// </summary>
    class CdaWebViewClient : WebViewClient
    {
        public Task<bool> Task
        {
            get { return taskCompletionSource.Task; }
        }
        private TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView? view, string? url)
        {
            // Returning false makes the web view load every URL itself rather than handing it to
            // another app.
            return false;
        }

        public override void OnPageFinished(WebView? view, string? url)
        {
            base.OnPageFinished(view, url);

            taskCompletionSource.SetResult(true);
        }
    }
}
