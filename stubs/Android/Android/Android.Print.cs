// Stands in for Android.Print (Mono.Android) and the phone's print spooler: PrintManager.Print
// drives the adapter as Android does (OnStart, OnLayout, OnWrite into a file, OnFinish) and logs
// the job. Output goes to the folder "Prints" of the app-data folder.
using System;
using System.IO;
using System.Linq;
using Android.OS;
using AndroidHost;

namespace Android.Print
{
    public enum PrintContentType
    {
        Document = 0,
        Photo = 1,
        Unknown = -1
    }

    public sealed class PageRange : Java.Lang.Object
    {
        /// <summary>
        /// Only AllPages can be made here, since the constructor is private; Android's PageRange
        /// has a public constructor that throws IllegalArgumentException for a negative start or
        /// end, or for a start past the end.
        /// </summary>
        private PageRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }
        public int End { get; }

        public static PageRange AllPages { get; } = new PageRange(0, int.MaxValue);
    }

    public sealed class PrintAttributes : Java.Lang.Object
    {
        private PrintAttributes()
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The built attributes carry no media size, resolution, margins or color mode, while
            /// Android's Builder has setters for these and its PrintAttributes exposes them.
            /// </summary>
            public PrintAttributes Build() => new PrintAttributes();
        }
    }

    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        private PrintDocumentInfo(string name, PrintContentType contentType)
        {
            Name = name;
            ContentType = contentType;
        }

        public string Name { get; }
        public PrintContentType ContentType { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly string name;
            private PrintContentType contentType = PrintContentType.Unknown;

            public Builder(string name)
            {
                // A null or empty name is taken as it is in this stub, whereas Android's builder
                // throws IllegalArgumentException for it.
                this.name = name;
            }

            public Builder SetContentType(PrintContentType type)
            {
                contentType = type;
                return this;
            }

            public PrintDocumentInfo Build() => new PrintDocumentInfo(name, contentType);
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public virtual void OnStart()
        {
        }

        public virtual void OnFinish()
        {
        }

        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);

        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        public abstract class LayoutResultCallback : Java.Lang.Object
        {
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed)
            {
            }

            public virtual void OnLayoutFailed(string error)
            {
            }

            public virtual void OnLayoutCancelled()
            {
            }
        }

        public abstract class WriteResultCallback : Java.Lang.Object
        {
            public virtual void OnWriteFinished(PageRange[] pages)
            {
            }

            public virtual void OnWriteFailed(string error)
            {
            }

            public virtual void OnWriteCancelled()
            {
            }
        }
    }

    public sealed class PrintManager : Java.Lang.Object
    {
        internal PrintManager()
        {
        }

        /// <summary>
        /// Starts the job: the spooler runs the adapter on the UI thread once Print has returned,
        /// as the print dialog does when the user prints.
        /// </summary>
        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            // Returns no PrintJob, unlike Android's Print, and shows no print dialog, so the user
            // can't change the attributes: the job lays out once with the given attributes and
            // writes once.
            var job = new Job(printJobName, documentAdapter, attributes);
            UiThread.Post(job.Start);
        }

        private static string PrintsFolder
        {
            get
            {
                var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "Prints");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        private sealed class Job
        {
            private readonly string name;
            private readonly PrintDocumentAdapter adapter;
            private readonly PrintAttributes attributes;
            private readonly CancellationSignal signal = new CancellationSignal();
            private PrintDocumentInfo info;
            private string outputPath;
            private ParcelFileDescriptor destination;
            private bool done;

            public Job(string name, PrintDocumentAdapter adapter, PrintAttributes attributes)
            {
                this.name = name;
                this.adapter = adapter;
                this.attributes = attributes;
            }

            public void Start()
            {
                signal.OnCancel(() => UiThread.Post(() => End("cancelled")));
                adapter.OnStart();
                adapter.OnLayout(null, attributes, signal, new Layout(this), new Bundle());
            }

            private void Write()
            {
                // Jobs are numbered on from the ones already in the folder.
                var folder = PrintsFolder;
                var number = 1 + Directory.GetFiles(folder).Select(f => Path.GetFileName(f).Split('-')[0]).Select(n => int.TryParse(n, out var done) ? done : 0).DefaultIfEmpty(0).Max();
                var fileName = string.Concat((info?.Name ?? name).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                outputPath = Path.Combine(folder, number + "-" + fileName);
                destination = new ParcelFileDescriptor(File.Create(outputPath));
                adapter.OnWrite(new[] { PageRange.AllPages }, destination, signal, new Writer(this));
            }

            private void End(string failure)
            {
                if (done)
                    return;
                done = true;
                destination?.Dispose();
                if (failure == null)
                {
                    PhoneLog.Write("printed '" + name + "' (" + info?.Name + ", " + new FileInfo(outputPath).Length + " bytes) to " + outputPath);
                }
                else
                {
                    if (outputPath != null)
                        File.Delete(outputPath);
                    PhoneLog.Write("print job '" + name + "' " + failure);
                }
                adapter.OnFinish();
            }

            private sealed class Layout : PrintDocumentAdapter.LayoutResultCallback
            {
                private readonly Job job;

                public Layout(Job job)
                {
                    this.job = job;
                }

                public override void OnLayoutFinished(PrintDocumentInfo info, bool changed)
                {
                    if (job.done)
                        return;
                    // The changed flag is not read here, and the single write always asks for all
                    // pages, whereas Android's spooler uses the flag to decide whether pages it
                    // already holds are still valid.
                    job.info = info;
                    job.Write();
                }

                public override void OnLayoutFailed(string error) => job.End("failed: " + error);

                public override void OnLayoutCancelled() => job.End("cancelled");
            }

            private sealed class Writer : PrintDocumentAdapter.WriteResultCallback
            {
                private readonly Job job;

                public Writer(Job job)
                {
                    this.job = job;
                }

                public override void OnWriteFinished(PageRange[] pages) => job.End(null);

                public override void OnWriteFailed(string error) => job.End("failed: " + error);

                public override void OnWriteCancelled() => job.End("cancelled");
            }
        }
    }
}
