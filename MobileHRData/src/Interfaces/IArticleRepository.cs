/*
 * Tracks which article identifiers have been read, with listing, lookup, adding, removing and a
 * membership test.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Interfaces
{
    public interface IArticleRepository
    {
        IEnumerable<string> GetReadArticleList();
        string Get(string articleId);
        void Add(string articleId);
        void Delete(string articleId);
        bool HasID(string articleId);
    }
}
