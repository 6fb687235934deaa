/*
 * Records, for each profile, when seven record pages were last visited, so items dated later can
 * be flagged as unseen. Every method shares two CredentialManager entries: "unseencontent/count"
 * holds the number of profiles, and "unseencontent/recorddata" holds a list of
 * RecordsPagesLastVisited indexed by profile id. Getters read the whole list, and setters change
 * one field and then write the whole list back. A count must be stored before Init or any setter
 * can build the list. CheckNumberOfProfiles stores it and rebuilds the list whenever the count
 * changes.
 */
using System;
using MobileHR.Data.Interfaces;
using MobileHR.Data.Model.UnseenContentModels;
using System.Collections.Generic;

namespace MobileHR.Data.Repositories
{
    public class UnseenContentRepository : IUnseenContentRepository
    {
        /// <summary>
        /// This is the prefix for both storage keys. Changing it leaves data saved under the old
        /// prefix unreachable.
        /// </summary>
        private const string credentialsKey = "unseencontent";
        private CredentialManager credentialManager;

        public UnseenContentRepository(CredentialManager credentialManager)
        {
            this.credentialManager = credentialManager;
        }

        /// <summary>
        /// Replaces any stored list with one fresh entry per profile and discards earlier visit
        /// times. A count of 3 stores three new entries, a count of 0 stores an empty list, and a
        /// missing count writes nothing.
        /// </summary>
        public void Init()
        {
            var num = GetProfileCount();
            if (num != null)
            {
                List<RecordsPagesLastVisited> records = new List<RecordsPagesLastVisited>();
                for (var i = 0; i < num; i++)
                {
                    records.Add(new RecordsPagesLastVisited());
                }

                credentialManager.StoreItem(credentialsKey + "/recorddata", records);
            }
        }

        /// <summary>
        /// Returns the current time while no list exists, so an item must be dated in the future to
        /// count as unseen. Once the list exists, profileId must lie between 0 and the list length
        /// minus 1, or the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public DateTime GetPersonalDetailsLastTimeVisited(int profileId)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if(records == null)
            {
                return DateTime.Now;
            }
            return records[profileId].PersonalDetailsPageLastVisited;
        }
        /// <summary>
        /// IsUnseenDocument uses this value. It has the same fallback to the current time and the
        /// same index range as the other getters.
        /// </summary>
        public DateTime GetDocumentsLastTimeVisited(int profileId)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                return DateTime.Now;
            }
            return records[profileId].DocumentsPageLastVisited;
        }
        /// <summary>
        /// IsUnseenMedication uses this value. It behaves like the documents getter but reads the
        /// medications field.
        /// </summary>
        public DateTime GetMedicationsLastTimeVisited(int profileId)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                return DateTime.Now;
            }
            return records[profileId].MedicationsPageLastVisited;
        }
        /// <summary>
        /// Follows the same pattern, reading the allergies field of the profile's entry.
        /// </summary>
        public DateTime GetAllergiesLastTimeVisited(int profileId)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                return DateTime.Now;
            }
            return records[profileId].AllergiesPageLastVisited;
        }
        /// <summary>
        /// Follows the same pattern, reading the Medicare benefits field.
        /// </summary>
        public DateTime GetMedicareBenefitsLastTimeVisited(int profileId)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                return DateTime.Now;
            }
            return records[profileId].MedicareBenefitsPageLastVisited;
        }
        /// <summary>
        /// Follows the same pattern, reading the immunisations field.
        /// </summary>
        public DateTime GetImmunisationsLastTimeVisited(int profileId)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                return DateTime.Now;
            }
            return records[profileId].ImmunisationsPageLastVisited;
        }
        /// <summary>
        /// Follows the same pattern, reading the organs field.
        /// </summary>
        public DateTime GetOrgansLastTimeVisited(int profileId)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                return DateTime.Now;
            }
            return records[profileId].OrgansPageLastVisited;
        }

        /// <summary>
        /// Whether a document dated <paramref name="date"/> came after the record's last visit to
        /// the documents page. An undated document never counts as unseen.
        /// </summary>
        public bool IsUnseenDocument(int profileId, DateTime? date)
        {
            // If the documents page was last visited at 10:00, a document dated 11:00 gives true.
            // One dated 09:00 or exactly 10:00 gives false because the comparison is strict.
            return date > GetDocumentsLastTimeVisited(profileId);
        }

        /// <summary>
        /// Whether a medication entry dated <paramref name="date"/> came after the record's last
        /// visit to the medications page. An undated entry never counts as unseen.
        /// </summary>
        public bool IsUnseenMedication(int profileId, DateTime? date)
        {
            // Uses the same strict comparison as documents, against the medications field of the
            // same profile's entry.
            return date > GetMedicationsLastTimeVisited(profileId);
        }

        /// <summary>
        /// On first use this calls Init and then reloads the list, because Init stores the list
        /// instead of returning it. That needs a stored count, or records stays null. A null
        /// timeOfVisit records the current local time, and the full list is written back so the
        /// change persists.
        /// </summary>
        public void SetPersonalDetailsLastTimeVisited(int profileId, DateTime? timeOfVisit)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if(records == null)
            {
                Init();
                records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            }
            if(timeOfVisit != null)
            {
                records[profileId].PersonalDetailsPageLastVisited = (DateTime)timeOfVisit;
            }
            else
            {
                records[profileId].PersonalDetailsPageLastVisited = DateTime.Now;
            }
            credentialManager.StoreItem(credentialsKey + "/recorddata", records);
        }

        /// <summary>
        /// Passing null stamps the current time. After that, IsUnseenDocument reports only
        /// documents dated later than this call.
        /// </summary>
        public void SetDocumentsLastTimeVisited(int profileId, DateTime? timeOfVisit)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                Init();
                records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            }
            if (timeOfVisit != null)
            {
                records[profileId].DocumentsPageLastVisited = (DateTime)timeOfVisit;
            }
            else
            {
                records[profileId].DocumentsPageLastVisited = DateTime.Now;
            }
            credentialManager.StoreItem(credentialsKey + "/recorddata", records);
        }

        /// <summary>
        /// Uses the same first-use and write-back steps as the personal details setter. The new
        /// stamp moves the threshold that IsUnseenMedication uses.
        /// </summary>
        public void SetMedicationsLastTimeVisited(int profileId, DateTime? timeOfVisit)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                Init();
                records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            }
            if (timeOfVisit != null)
            {
                records[profileId].MedicationsPageLastVisited = (DateTime)timeOfVisit;
            }
            else
            {
                records[profileId].MedicationsPageLastVisited = DateTime.Now;
            }
            credentialManager.StoreItem(credentialsKey + "/recorddata", records);
        }

        /// <summary>
        /// Uses the same steps, changing only the allergies field of the profile's entry.
        /// </summary>
        public void SetAllergiesLastTimeVisited(int profileId, DateTime? timeOfVisit)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                Init();
                records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            }
            if (timeOfVisit != null)
            {
                records[profileId].AllergiesPageLastVisited = (DateTime)timeOfVisit;
            }
            else
            {
                records[profileId].AllergiesPageLastVisited = DateTime.Now;
            }
            credentialManager.StoreItem(credentialsKey + "/recorddata", records);
        }

        /// <summary>
        /// Uses the same steps, changing only the Medicare benefits field of the profile's entry.
        /// </summary>
        public void SetMedicareBenefitsLastTimeVisited(int profileId, DateTime? timeOfVisit)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                Init();
                records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            }
            if (timeOfVisit != null)
            {
                records[profileId].MedicareBenefitsPageLastVisited = (DateTime)timeOfVisit;
            }
            else
            {
                records[profileId].MedicareBenefitsPageLastVisited = DateTime.Now;
            }
            credentialManager.StoreItem(credentialsKey + "/recorddata", records);
        }

        /// <summary>
        /// Uses the same steps, changing only the immunisations field of the profile's entry.
        /// </summary>
        public void SetImmunisationsLastTimeVisited(int profileId, DateTime? timeOfVisit)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                Init();
                records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            }
            if (timeOfVisit != null)
            {
                records[profileId].ImmunisationsPageLastVisited = (DateTime)timeOfVisit;
            }
            else
            {
                records[profileId].ImmunisationsPageLastVisited = DateTime.Now;
            }
            credentialManager.StoreItem(credentialsKey + "/recorddata", records);
        }

        /// <summary>
        /// Uses the same steps, changing only the organs field of the profile's entry.
        /// </summary>
        public void SetOrgansLastTimeVisited(int profileId, DateTime? timeOfVisit)
        {
            var records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if (records == null)
            {
                Init();
                records = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            }
            if (timeOfVisit != null)
            {
                records[profileId].OrgansPageLastVisited = (DateTime)timeOfVisit;
            }
            else
            {
                records[profileId].OrgansPageLastVisited = DateTime.Now;
            }
            credentialManager.StoreItem(credentialsKey + "/recorddata", records);
        }

        /// <summary>
        /// Compares against the stored count and, only on a mismatch, runs Clear, SetProfileCount
        /// and Init in that order, because Init reads the count that SetProfileCount has just
        /// written. For example, a stored count of 2 and noOfProfiles of 3 produce a fresh
        /// three-entry list and lose all earlier visit times. An equal count changes nothing.
        /// </summary>
        public void CheckNumberOfProfiles(int noOfProfiles)
        {
            if (noOfProfiles != credentialManager.RetrieveItem<int>(credentialsKey + "/count"))
            {
                Clear();
                SetProfileCount(noOfProfiles);
                Init();
            }
        }

        /// <summary>
        /// Init builds a list only when this value is non-null.
        /// </summary>
        public int? GetProfileCount()
        {
            return credentialManager.RetrieveItem<int?>(credentialsKey + "/count");
        }

        public void SetProfileCount(int noOfProfiles)
        {
            credentialManager.StoreItem(credentialsKey + "/count", noOfProfiles);
        }

        /// <summary>
        /// Deletes both entries only when the list exists. A count stored without a list stays in
        /// place, and CheckNumberOfProfiles then overwrites it through SetProfileCount.
        /// </summary>
        public void Clear()
        {
            var record = credentialManager.RetrieveItem<List<RecordsPagesLastVisited>>(credentialsKey + "/recorddata");
            if(record != null)
            {
                credentialManager.Delete(credentialsKey + "/count");
                credentialManager.Delete(credentialsKey + "/recorddata");
            }
        }
    }
}
