/*
 * Shares attachment paths or a link under a title and reports a boolean outcome.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileHR.Data
{
    public interface IShareSheet
    {
        Task<bool> ShareAttachments(string title, IEnumerable<string> attachments);
        Task<bool> ShareLink(string title, string uri);
    }
}
