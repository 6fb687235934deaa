/*
 * Platform file access for cache paths, asset text streams, saving bytes by name and clearing the
 * cache.
 */
using System.IO;
using System.Threading.Tasks;

namespace MobileHR.Data
{
    public interface IFileManager
    {
        string GetAppCachePath(string filename);

        Task<StreamReader> GetAssetFileStream(string filename);
        Task SaveFile(string filename, byte[] content);
        Task ClearCache();
    }
}
