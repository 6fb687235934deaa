/*
 * Stores read article identifiers in CredentialManager under two kinds of key. A list of every
 * identifier sits under "articles", and each article has its own entry under "articles/<id>" whose
 * value is the identifier. Add and Delete update both, while Get and HasID read only the
 * per-article entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileHR.Data.Interfaces;

namespace MobileHR.Data.Repositories
{
    public class ArticleRepository : IArticleRepository
    {
        const string ARTICLES_KEY = "articles";
        private CredentialManager credentialManager;

        public ArticleRepository(CredentialManager credentialManager)
        {
            this.credentialManager = credentialManager;
        }

        public IEnumerable<string> GetReadArticleList()
        {
            // Returns an empty sequence instead of null when nothing has been stored yet.
            return credentialManager.RetrieveItem<List<string>>(ARTICLES_KEY) ?? Enumerable.Empty<string>();
        }

        public void Add(string articleId)
        {
            // The list grows only for new identifiers. Adding "a" twice leaves ["a"], not ["a",
            // "a"], but the per-article entry is written both times.
            if (!GetReadArticleList().Contains(articleId))
            {
                SaveArticleList(GetReadArticleList().Concat(new string[] { articleId }));
            }

            credentialManager.StoreItem(ARTICLES_KEY + "/" + articleId, articleId);
        }

        public string Get(string articleId)
        {
            return credentialManager.RetrieveItem<string>(ARTICLES_KEY + "/" + articleId);
        }

        public bool HasID(string articleId)
        {
            // Checks the per-article entry, not the list, so the two must be kept in step.
            return credentialManager.RetrieveItem<string>(ARTICLES_KEY + "/" + articleId) != null;
        }

        public void Delete(string articleId)
        {
            credentialManager.Delete(ARTICLES_KEY + "/" + articleId);

            var articleList = GetReadArticleList()?.Where(id => id != articleId);
            if (articleList != null)
            {
                SaveArticleList(articleList);
            }
            else
            {
                credentialManager.Delete(ARTICLES_KEY);
            }
        }

        /// <summary>
        /// Deletes each listed identifier through Delete, which removes both its entry and its
        /// place in the list.
        /// </summary>
        public void Clear()
        {
            foreach (var articleId in GetReadArticleList())
            {
                Delete(articleId);
            }
        }

        void SaveArticleList(IEnumerable<string> identifierList)
        {
            credentialManager.StoreItem(ARTICLES_KEY, identifierList);
        }
    }
}
