/*
 * Opens a PDF in another app through a view intent, and sets up a web view renderer that can read
 * local files. On newer Android the URI comes from this class's file provider, so the viewer gets
 * read access through the granted URI permission; older versions get a plain file URI. Both
 * classes are registered with the Xamarin Forms dependency service.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using Java.IO;
using MobileHR.Data;
using MobileHR.Droid;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Android.App.Application;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

[assembly: Dependency(typeof(PdfService))]
[assembly: Dependency(typeof(PdfWebViewRenderer))]
namespace MobileHR.Droid
{
    /// <summary>
    /// Only the paths listed in the provider_paths XML resource can be shared. Because the provider
    /// is not exported but grants URI permissions, other apps reach files only through grants such
    /// as the one DisplayPdf adds.
    /// </summary>
    [ContentProvider(new string[] { "prinorix.mobilehr.fileProvider" }, Exported = false, GrantUriPermissions = true)]
    [MetaData("android.support.FILE_PROVIDER_PATHS", Resource = "@xml/provider_paths")]
    public class PdfService : FileProvider, IPdfService
    {
        public Task<bool> DisplayPdf(string FilePath)
        {
            Uri uri;

            // The test is strictly greater than Lollipop (API 21), so Lollipop itself takes the
            // file-URI branch.
            if (Android.OS.Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
            {
                Java.IO.File file = new Java.IO.File(FilePath);
                // The authority is the one this class declares; GetUriForFile throws for any other.
                uri = FileProvider.GetUriForFile(Application.Context, "prinorix.mobilehr.fileProvider", file);
            }
            else
            {
                uri = Uri.Parse("file:///" + FilePath);
            }

            // The MIME type comes from the URI's extension, so a path ending in .pdf gives
            // application/pdf; an extension that is not recognised gives a null type.
            string extension = MimeTypeMap.GetFileExtensionFromUrl(uri.ToString());
            string type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);

            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, type);
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
            try
            {
                Application.Context.StartActivity(intent);
            }
            catch(Exception)
            {
                // If the activity fails to start for any reason, such as no app handling the type,
                // a short toast is shown and false is returned.
                Toast.MakeText(Application.Context, "No Application Available to View PDF", ToastLength.Short).Show();
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        public string GetFileLocation(string FilePath)
        {
            var uri = Uri.Parse("file://" + FilePath);
            return uri.ToString();
        }
    }

    public class PdfWebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        public PdfWebViewRenderer(Android.Content.Context context) 
            : base(context)
        {
        }
        
        /// <summary>
        /// The settings are applied whenever a new element attaches. Pages loaded from file URLs
        /// may read other local files, but they get no access to other origins.
        /// </summary>
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowFileAccessFromFileURLs = true;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
            }
        }
    }
}
