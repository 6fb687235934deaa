/*
 * Declares per-profile bookkeeping keyed by profile id: when each health-record section was last
 * visited, whether a document or medication date counts as unseen, and a stored profile count.
 */
using System;
namespace MobileHR.Data.Interfaces
{
    public interface IUnseenContentRepository
    {
        void Init();
        /// <summary>
        /// Getters return a non-nullable DateTime, so an implementation must supply some value for
        /// a section that was never visited.
        /// </summary>
        DateTime GetPersonalDetailsLastTimeVisited(int profileId);
        DateTime GetDocumentsLastTimeVisited(int profileId);
        DateTime GetMedicationsLastTimeVisited(int profileId);
        DateTime GetMedicareBenefitsLastTimeVisited(int profileId);
        DateTime GetImmunisationsLastTimeVisited(int profileId);
        DateTime GetAllergiesLastTimeVisited(int profileId);
        DateTime GetOrgansLastTimeVisited(int profileId);
        bool IsUnseenDocument(int profileId, DateTime? date);
        bool IsUnseenMedication(int profileId, DateTime? date);
        void SetPersonalDetailsLastTimeVisited(int profileId, DateTime? timeOfVisit);
        void SetDocumentsLastTimeVisited(int profileId, DateTime? timeOfVisit);
        void SetMedicationsLastTimeVisited(int profileId, DateTime? timeOfVisit);
        void SetAllergiesLastTimeVisited(int profileId, DateTime? timeOfVisit);
        void SetMedicareBenefitsLastTimeVisited(int profileId, DateTime? timeOfVisit);
        void SetImmunisationsLastTimeVisited(int profileId, DateTime? timeOfVisit);
        void SetOrgansLastTimeVisited(int profileId, DateTime? timeOfVisit);
        void CheckNumberOfProfiles(int noOfProfiles);
        /// <summary>
        /// The count is nullable on read, so "no count stored" can be told apart from a count of
        /// zero.
        /// </summary>
        int? GetProfileCount();
        void SetProfileCount(int noOfProfiles);
    }
}
