using System.IO;
using System.Threading.Tasks;
using MobileHR.Data;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(MobileHR.Droid.FileManager))]
namespace MobileHR.Droid
{
    /// <summary>
    /// Document files are kept in the app's cache folder. Secure storage lives in isolated
    /// storage, outside it, so clearing the cache never touches it.
    /// </summary>
    public class FileManager : IFileManager
    {
        private static string CacheFolder => Application.Context.CacheDir.AbsolutePath;

        /// <summary>
        /// The name is joined to the cache folder as it is, so a name that climbs out of the
        /// folder stays visible to the caller's own check.
        /// </summary>
        public string GetAppCachePath(string filename)
        {
            return Path.Combine(CacheFolder, filename);
        }

        public Task<StreamReader> GetAssetFileStream(string filename)
        {
            return Task.FromResult(new StreamReader(Application.Context.Assets.Open(filename)));
        }

        /// <summary>
        /// The filename is the full path from GetAppCachePath; missing folders are made first.
        /// </summary>
        public Task SaveFile(string filename, byte[] content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllBytes(filename, content);
            return Task.CompletedTask;
        }

        public Task ClearCache()
        {
            var cache = new DirectoryInfo(CacheFolder);
            foreach (var file in cache.GetFiles())
                file.Delete();
            foreach (var folder in cache.GetDirectories())
                folder.Delete(true);
            return Task.CompletedTask;
        }
    }
}
