/*
 * Downloads a clinical document package and shows it in a web view, with an overview page plus any
 * HTML or PDF attachments the user can switch between, follow links from, and print. The
 * constructor starts LoadContent, which runs DownloadDocument on a background task.
 * DownloadDocument fetches the package, lets the user stop on a rendering-version warning, and
 * hands the package to SplitAndSaveFiles. That method writes light and dark overview HTML and the
 * attachments into the app cache and builds Files, from which SetDefaultFile picks SelectedFile.
 * SelectedFile drives Source and HasSource for the bound view, and the navigation handlers map
 * tapped links back to entries in Files.
 */
using MobileHR.Data;
using MobileHR.Data.Cda;
using MobileHR.Data.Model;
using MobileHR.Model;
using Nehta.VendorLibrary.CDAPackage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

namespace MobileHR.Views.Main.Documents
{
    public partial class ShowDocumentScreen : PatientBaseScreen, IModalPage
    {
        #region Private Members

        /// <summary>
        /// Identifier passed to the constructor; a ".zip" suffix sends it to the test loader,
        /// otherwise it is URL-encoded for the authenticated download.
        /// </summary>
        private string documentId;

        /// <summary>
        /// Filled only when the authenticated download fails; LoadContent shows these only when
        /// Files came back empty.
        /// </summary>
        private List<Issue> DownloadIssues = new List<Issue>();

        /// <summary>
        /// Cache paths of the light and dark overview HTML, set by SplitAndSaveFiles and reused by
        /// GetLightOrDarkCDADocument when the page reappears; empty until a package has been saved.
        /// </summary>
        private string CdaOverviewPath = "";

        private string CdaOverviewPathDark = "";

        private List<File> _files = new List<File>();

        /// <summary>
        /// Placeholder with an empty Path, so Source stays null until a real file is selected.
        /// </summary>
        private File _selectedFile = new File { Path = "", Title = "" };

        #endregion

        #region Public Properties

        public List<File> Files
        {
            get { return _files; }
            // Compares by reference. Files is assigned from the background download task, and only
            // the HasMultipleFiles notification is queued onto the main thread.
            set
            {
                if (_files != value)
                {
                    _files = value;
                    this.OnPropertyChanged(nameof(Files));
                    this.OnPropertyChanged(nameof(HasFiles));
                    Device.BeginInvokeOnMainThread(() => {
                        this.OnPropertyChanged(nameof(HasMultipleFiles));
                    });
                }
            }
        }

        public bool HasFiles
        {
            get
            {
                return Files.Any();
            }
        }

        public bool HasMultipleFiles
        {
            get
            {
                // Null-conditional comparison, so a null list yields false rather than throwing.
                return Files?.Count > 1;
            }
        }

        public File SelectedFile
        {
            get { return _selectedFile; }
            // Notifications are queued onto the main thread because this setter is reached from
            // LoadContent, SetDefaultFile and the web view navigation handlers.
            set
            {
                if (_selectedFile != value)
                {
                    _selectedFile = value;
                    Device.BeginInvokeOnMainThread(() => {
                        this.OnPropertyChanged(nameof(SelectedFile));
                        this.OnPropertyChanged(nameof(Source));
                        this.OnPropertyChanged(nameof(HasSource));
                    });
                }
            }
        }

        public string Source
        {
            get
            {
                // An empty path is treated like no file; for example, the initial placeholder with
                // Path "" gives null, so HasSource is false.
                return !String.IsNullOrEmpty(SelectedFile?.Path) ? SelectedFile?.Path : null;
            }
        }

        public bool HasSource
        {
            get
            {
                return Source != null;
            }
        }

        public string DismissText { get; set; } = "Close";

        public bool ShowDismissButton { get; set; } = true;

        #endregion

        #region Initialization

        public ShowDocumentScreen(string documentId) : base()
        {
            // Turns off the iOS safe-area inset so the page can extend to the screen edges.
            this.On<iOS>().SetUseSafeArea(false);

            this.documentId = documentId;
            InitializeComponent();
            // Not awaited, so the download continues after the constructor returns.
            LoadContent();
        }

        protected override void OnAppearing()
        {
            // Each time the page appears, the overview entry is pointed at the light or dark HTML
            // for the current theme; before Files is filled this does nothing.
            GetLightOrDarkCDADocument();
        }

        /// <summary>
        /// Clears the selection and list first, then downloads. Afterwards it either selects a
        /// default file or, when nothing loaded and issues were recorded, reports them and closes
        /// the modal. If the user cancelled at the version prompt, Files and DownloadIssues are
        /// both empty and neither branch runs.
        /// </summary>
        public override async Task LoadContent()
        {
            IsBusy = true;
            SelectedFile = null;
            Files = new List<File>();

            await CatchExceptions(async () =>
            {
                IsBusy = true;

                // Keeps the network call, parsing and file writes off the UI thread.
                await Task.Run(async () =>
                {
                    await DownloadDocument();
                });

                if(Files.Any())
                {
                    SetDefaultFile();
                }
                else if(DownloadIssues.Any())
                {
                    // Handle Failed to load CDAPackage
                    string message = String.Join("\n\n", DownloadIssues.Select((issue) => issue.Description));
                    // Issue descriptions are joined with blank lines between them.
                    await DisplayAlert("Failed to download document", message, "OK");
                    await this.Navigation.PopModalAsync();
                }
            });

            IsBusy = false;
        }

        private async Task DownloadDocument()
        {
            CDAPackage downloadedPackage;

            if (documentId.EndsWith(".zip", StringComparison.CurrentCulture))
            {
                downloadedPackage = DocumentLoader.LoadPackage((await App.DataManager.GetDocumentTest(documentId)));
            }
            else
            {
                // AuthenticatedTask supplies the access token. The related person's id is passed
                // when the selected profile has one, otherwise null.
                var downloadResponse = await App.Authenticator.AuthenticatedTask((token) =>
                {
                    return App.DataManager.GetDocument(token, WebUtility.UrlEncode(documentId), SelectedProfile?.RelatedPerson?.Id);
                });

                if (!downloadResponse.WasSuccess)
                {
                    // Files is left empty here so LoadContent falls through to the issue alert.
                    DownloadIssues = downloadResponse.Issues;
                    return;
                }

                downloadedPackage = DocumentLoader.LoadPackage(downloadResponse.Data);
            }
            
            // The rendered root is extracted here only to look for the version warning;
            // SplitAndSaveFiles extracts it again to save it.
            var documentRoot = DocumentLoader.ExtractDocumentRoot(downloadedPackage);
            if (await CheckForVersionMismatch(documentRoot))
            {
                // Files is not set, so nothing is displayed.
                return; // Cancelled
            }

            Files = await SplitAndSaveFiles(downloadedPackage);
        }

        /// <summary>
        /// The overview is always the first entry, followed by one entry per saved HTML or PDF
        /// attachment. GetLightOrDarkCDADocument relies on the overview staying first.
        /// </summary>
        private async Task<List<File>> SplitAndSaveFiles(CDAPackage downloadedPackage) 
        {
            var fileManager = DependencyService.Get<IFileManager>();
            var documentRootPath = fileManager.GetAppCachePath("document.html");
            var documentRoot = DocumentLoader.ExtractDocumentRoot(downloadedPackage);

            await fileManager.SaveFile(documentRootPath, Encoding.UTF8.GetBytes(documentRoot));
            CdaOverviewPath = documentRootPath;

            var documentRootPathDark = fileManager.GetAppCachePath("documentdark.html");
            var documentRootDark = DocumentLoader.ExtractDocumentRootBlack(downloadedPackage);
            await fileManager.SaveFile(documentRootPathDark, Encoding.UTF8.GetBytes(documentRootDark));
            CdaOverviewPathDark = documentRootPathDark;

            var cacheFolder = System.IO.Path.GetDirectoryName(documentRootPath);
            // The cache directory, made absolute ("." when the path has no directory part), is the
            // boundary each attachment's resolved path must stay inside.
            cacheFolder = System.IO.Path.GetFullPath(String.IsNullOrEmpty(cacheFolder) ? "." : cacheFolder);

            var files = new List<File>();
            // The list is built on the main thread, where the requested theme is read to pick the
            // overview variant.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var isDarkTheme = AppInfo.RequestedTheme == AppTheme.Dark;
                files = new List<File> { new File { Title = "Document Overview", Path = $"file://{(isDarkTheme ? documentRootPathDark : documentRootPath)}" } };
                if(downloadedPackage?.CDADocumentAttachments != null && downloadedPackage.CDADocumentAttachments.Any()) 
                {
                    // Counts only HTML and PDF attachments, case-insensitively; this is the "of N"
                    // in each title.
                    int? count = downloadedPackage?.CDADocumentAttachments?.Count(i => i.FileName.ToLower().EndsWith(".html") || i.FileName.ToLower().EndsWith(".pdf"));
                    // Advances for every attachment, including skipped and non-displayed ones. For
                    // [b.pdf, c.html] the titles are "Attachment (1 of 2)" and "Attachment (2 of
                    // 2)".
                    int index = 0;
                    foreach (var a in downloadedPackage?.CDADocumentAttachments)
                    {
                        var path = fileManager.GetAppCachePath(a.FileName);
                        // Names that resolve outside the cache folder, such as ones containing
                        // "../", are neither written nor listed.
                        if (!IsInsideFolder(path, cacheFolder))
                        {
                            index++;
                            continue;
                        }

                        // Every contained attachment is written whatever its type; only HTML and
                        // PDF are added to Files.
                        await fileManager.SaveFile(path, a.FileContent);
                        // Only add HTML & PDF attachments
                        if (a.FileName.ToLower().EndsWith(".html") || a.FileName.ToLower().EndsWith(".pdf"))
                        {
                            var title = $"Attachment ({index + 1} of {count})";
                            var attachmentPath = Device.RuntimePlatform == "Android" && a.FileName.ToLower().EndsWith(".pdf")
                                                ? "file:///android_asset/pdfjs/web/viewer.html?file=" + path
                                                : $"file://{path}";
                            files.Add(new File{
                                Title = title,
                                Path = attachmentPath
                            }); 
                        }
                        index++;
                    }
                }
            });

            return files;
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            // Appends exactly one separator so a sibling folder sharing the prefix does not match.
            // With folder "/data/cache": "/data/cache/a.pdf" passes, "/data/cacheX/a.pdf" fails,
            // and "/data/cache/../a.pdf" normalises to "/data/a.pdf" and fails.
            var prefix = folder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(path).StartsWith(prefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Picks the first attachment when there is more than the overview and the page Title does
        /// not contain "view" (case-insensitive); otherwise it picks the overview.
        /// </summary>
        private void SetDefaultFile()
        {
            // Set the Default loaded file as the Document Overview, only set to attachment if there are ones to display
            SelectedFile = Files.Count > 1 && !Title.ToLower().Contains("view") ? Files.FirstOrDefault(i => i.Title.Contains("Attachment")) : Files.FirstOrDefault(i => i.Title.Contains("Overview"));
            // Raised directly as well, since the setter skips notification when the same instance
            // is assigned again.
            this.OnPropertyChanged(nameof(SelectedFile));
        }

        /// <summary>
        /// Returns true only when the warning sentence appears in the rendered document and the
        /// user chooses Cancel.
        /// </summary>
        private async Task<bool> CheckForVersionMismatch(string document)
        {
            // If we're above the max version, ask the user to either view or cancel
            if (document.Contains("The document you are about to view is newer than this software was designed to display."))
            {
                var message = "The document you are about to view is newer than this software was designed to display. The document may not be fully displayed as the original author intended.";
                // Lets the prompt run on the main thread while the caller, on a background task,
                // awaits the user's answer.
                var result = new TaskCompletionSource<bool>();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // DisplayAlert returns true for Continue, so the negation maps Continue to
                    // false (proceed) and Cancel to true.
                    result.SetResult(!(await Application.Current.MainPage.DisplayAlert("Rendering Version Mismatch", message, "Continue", "Cancel")));
                });
                return await result.Task;
            }

            return false;
        }

        private void GetLightOrDarkCDADocument()
        {
            if (Files.Any())
            {
                // Mutates the first entry in place rather than replacing Files; the SelectedFile
                // notification makes the bound view reread it.
                Files.FirstOrDefault().Path = $"file://{(App.ShouldSetDarkMode() ? CdaOverviewPathDark : CdaOverviewPath)}";

                Device.BeginInvokeOnMainThread(() => {
                    this.OnPropertyChanged(nameof(SelectedFile));
                });
            }
        }

        #endregion

        #region Events

        private async void ChangeSelectedDocument(object sender, EventArgs args)
        {
            // Entries are matched back by title, so with duplicate titles the first match wins.
            var result = await DisplayActionSheet("Switch Document", "Cancel", null, Files?.Select((i) => i.Title).ToArray());
            if (result != null && result != "Cancel")
            {
                var file = Files?.FirstOrDefault((i) => i?.Title == result);
                if(file != null)
                {
                    SelectedFile = file;
                }
            }
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Clears the busy state once the web view has finished loading a page.
            IsBusy = false;
        }

        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            await CatchExceptions(async () =>
            {
                if(Device.RuntimePlatform == "Android") 
                {
                    await AndroidNavigation(sender, e);
                }
                else if(Device.RuntimePlatform == "iOS") 
                {
                    await IOSNavigation(sender, e);
                }
            });

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"{e.Url.Split(':').FirstOrDefault()} Link Selected");
        }

        /// <summary>
        /// http, https and file URLs select the Files entry whose path the URL contains, or keep
        /// the current one; the navigation is not cancelled. Other schemes except geo are ignored.
        /// </summary>
        private async Task AndroidNavigation(object sender, WebNavigatingEventArgs e)
        {
            var url = e.Url;

            if (url.StartsWith("http:", StringComparison.CurrentCulture) || url.StartsWith("https:", StringComparison.CurrentCulture) || e.Url.StartsWith("file:", StringComparison.CurrentCulture))
            {
                // If we're opening a local file, set attachment to view via webview
                SelectedFile = Files?.FirstOrDefault(i => url.Contains(i?.Path)) ?? SelectedFile;
                return;
            }

            var newUrl = e.Url;

            if (newUrl.StartsWith("geo:"))
            {
                // For example "geo:-33.8,151.2" becomes "geo:0,0?q=-33.8,151.2".
                newUrl = "geo:0,0?q=" + newUrl.Substring(4);
                await Launcher.OpenAsync(new Uri(newUrl));
            }
        }

        private async Task IOSNavigation(object sender, WebNavigatingEventArgs e)
        {
            // Unlike Android, the selection only changes when the URL ends in .pdf or .html.
            if (e.Url.StartsWith("http:", StringComparison.CurrentCulture) || e.Url.StartsWith("https:", StringComparison.CurrentCulture) || e.Url.StartsWith("file:", StringComparison.CurrentCulture))
            {
                // If we're opening a local file, set attachment to view via webview
                if (e.Url.ToLower().EndsWith(".pdf", StringComparison.CurrentCulture) || e.Url.ToLower().EndsWith(".html", StringComparison.CurrentCulture))
                {
                    SelectedFile = Files.FirstOrDefault(i => e.Url.Contains(i?.Path)) ?? SelectedFile;
                }
                return;
            }

            if (e.Url.StartsWith("geo:", StringComparison.CurrentCulture))
            {
                var googleMapUrl = "comgooglemaps://?q=" + e.Url.Substring(4);
                var appleMapUrl = "http://maps.apple.com/?q=" + e.Url.Substring(4);
                var env = DependencyService.Get<IEnvironment>();
                // Google Maps is tried first and Apple Maps only when the Google scheme cannot be
                // opened; if neither can, nothing happens.
                if (env.CanOpenUrl(googleMapUrl))
                {
                    await Launcher.OpenAsync(new Uri(googleMapUrl));
                }
                else if (env.CanOpenUrl(appleMapUrl))
                {
                    await Launcher.OpenAsync(new Uri(appleMapUrl));
                }
            }
        }

        private async void PrintButton_Clicked(object sender, EventArgs args)
        {
            await PerformPrint();
        }

        private async Task PerformPrint()
        {
            // Returns while loading or printing so repeated taps do not start another print.
            if (IsBusy)
                return;

            if (SelectedFile?.Path != null)
            {
                await SingleRunAsync(async () =>
                {

                    // To stop being logged out while opening and closing the print preview on ios
                    ((App)Application.Current).DisableNextLogOut();

                    var printService = DependencyService.Get<IPrintService>();

                    if (printService != null)
                    {
                        IsBusy = true;
                        // The Android print service takes a plain path; a PDF's path follows the viewer's "?file=".
                        var filePath = Device.RuntimePlatform == "iOS" ? SelectedFile?.Path : SelectedFile?.Path?.Split(new[] { "?file=" }, StringSplitOptions.None).Last().Replace("file://", "");
                        try
                        {
                            var res = await printService.PrintDocument(filePath);
                            // A non-null result is treated as an error message to show.
                            if (res != null)
                            {
                                await Application.Current.MainPage.DisplayAlert("Error printing document", res, "OK");
                            }
                        }
                        catch (Exception e)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error printing document", "We could not open the Print Preview for this document.", "OK");
                        }
                        finally
                        {
                            // Runs on success, on a reported error and on an exception, so the
                            // busy state is always released.
                            IsBusy = false;
                        }
                    }
                });
            }
        }

        #endregion

        private bool IsPrintable(string path)
        {
            var lowerCase = path.ToLower();
            // Case-insensitive extension check; only HTML and PDF count.
            return lowerCase.EndsWith(".html") || lowerCase.EndsWith(".pdf");
        }

        public void Dismiss()
        {
            // Pops this modal page on the main thread, so it can be called from any thread.
            Device.BeginInvokeOnMainThread(() => {
                Navigation.PopModalAsync();
            });
        }

        private void OpenAttachmentPDF(string url)
        {
            if (Device.RuntimePlatform == "Android")
            {
                url = "file:///android_asset/pdfjs/web/viewer.html?file=" + url;
            }
        }
    }
}
