/*
 * Has the same shape as the article store, but holds the identifiers of dismissed static messages.
 */
using System.Collections.Generic;
namespace MobileHR.Data.Interfaces
{
    public interface IStaticMessageRepository
    {
        IEnumerable<string> GetDismissedMessageList();
        string Get(string messageId);
        void Add(string messageId);
        void Delete(string messageId);
        bool HasID(string messageId);
    }
}
