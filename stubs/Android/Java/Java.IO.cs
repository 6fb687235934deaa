// Stands in for Mono.Android's Java.IO binding: File, FileDescriptor and the file streams that
// MobileHRDroid's print adapter copies with. They work on the phone's real files.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }

    /// <summary>An open file, as a ParcelFileDescriptor hands it out.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }
    }

    public class FileInputStream : Java.Lang.Object
    {
        private readonly Stream stream;

        public FileInputStream(string name)
        {
            if (!System.IO.File.Exists(name))
                throw new FileNotFoundException(name + ": open failed: ENOENT (No such file or directory)", name);
            stream = System.IO.File.OpenRead(name);
        }

        /// <summary>The number of bytes read, or -1 at the end of the file, as in Java.</summary>
        public int Read(byte[] b)
        {
            var count = stream.Read(b, 0, b.Length);
            return count == 0 ? -1 : count;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                stream.Dispose();
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly Stream stream;

        public FileOutputStream(FileDescriptor fdObj)
        {
            stream = fdObj.Stream;
        }

        public void Write(byte[] b, int off, int len)
        {
            stream.Write(b, off, len);
            stream.Flush();
        }
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>Runs callbacks; the context's MainExecutor runs them on the UI thread.</summary>
    public interface IExecutor
    {
    }
}
