/*
 * Loads a URL and reports each navigation to an asynchronous string callback.
 */
using System;
using System.Threading.Tasks;

namespace MobileHR.Data
{
    public interface IMyGovAuthScreen
    {
        Task<bool> LoadUrl(string url, Func<string, Task> navigationCallback);
    }
}
