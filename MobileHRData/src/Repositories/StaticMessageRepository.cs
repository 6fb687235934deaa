/*
 * Keeps dismissed static message IDs in two places through CredentialManager: a list under
 * "messages" and one entry per ID under "messages/{id}". Add writes to both. Get and HasID read
 * only the per-ID entry. Delete removes the ID from both, and Clear deletes every ID in the list.
 */
using MobileHR.Data;
using MobileHR.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileHR.Data.Repositories
{
    public class StaticMessageRepository : IStaticMessageRepository
    {
        private const string MESSAGE_KEY = "messages";

        private CredentialManager credentialManager;

        public StaticMessageRepository(CredentialManager credentialManager)
        {
            this.credentialManager = credentialManager;
        }

        public IEnumerable<string> GetDismissedMessageList()
        {
            var messageList = credentialManager.RetrieveItem<List<string>>(MESSAGE_KEY);
            // A missing list is read as empty, so callers never get null.
            return messageList ?? Enumerable.Empty<string>();
        }

        public void Add(string messageId)
        {
            // A duplicate ID is not added to the list again, but its per-ID entry is written again
            // anyway.
            if (!GetDismissedMessageList().Contains(messageId))
            {
                SaveMessageList(GetDismissedMessageList().Concat(new[]
                {
                    messageId,
                }));
            }

            credentialManager.StoreItem($"messages/{messageId}", messageId);
        }

        public string Get(string messageId)
        {
            return credentialManager.RetrieveItem<string>($"messages/{messageId}");
        }

        /// <summary>
        /// Only the per-ID entry is checked, so an ID present only in the list reports false.
        /// </summary>
        public bool HasID(string messageId)
        {
            return credentialManager.RetrieveItem<string>($"messages/{messageId}") != null;
        }

        public void Delete(string messageId)
        {
            credentialManager.Delete($"messages/{messageId}");
            // Filters out every copy of the ID. Deleting an ID that is not listed saves the list
            // unchanged.
            var messageList = GetDismissedMessageList()?.Where(id => id != messageId);
            if (messageList != null)
            {
                SaveMessageList(messageList);
            }
            else
            {
                credentialManager.Delete(MESSAGE_KEY);
            }
        }

        public void Clear()
        {
            // Only listed IDs are removed. A per-ID entry whose ID is missing from the list stays.
            foreach (var messageId in GetDismissedMessageList())
            {
                Delete(messageId);
            }
        }

        private void SaveMessageList(IEnumerable<string> identifierList)
        {
            credentialManager.StoreItem(MESSAGE_KEY, identifierList);
        }
    }
}
