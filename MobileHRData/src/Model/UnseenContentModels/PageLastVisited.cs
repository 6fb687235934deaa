/*
 * Records when pages were last visited. Each timestamp defaults to local DateTime.Now at
 * construction, so a new object reports every page as visited at that moment until real values are
 * set or loaded. One class tracks a single page by title; the other keeps one timestamp per
 * records page.
 */
using System;

namespace MobileHR.Data.Model.UnseenContentModels
{
    public class PageLastVisited
    {
        public string PageTitle { get; set; }
        public DateTime LastVisitedDateTime { get; set; } = DateTime.Now;
    }

    public class RecordsPagesLastVisited
    {
        public DateTime PersonalDetailsPageLastVisited { get; set; } = DateTime.Now;
        public DateTime DocumentsPageLastVisited { get; set; } = DateTime.Now;
        public DateTime MedicationsPageLastVisited { get; set; } = DateTime.Now;
        public DateTime AllergiesPageLastVisited { get; set; } = DateTime.Now;
        public DateTime MedicareBenefitsPageLastVisited { get; set; } = DateTime.Now;
        public DateTime ImmunisationsPageLastVisited { get; set; } = DateTime.Now;
        public DateTime OrgansPageLastVisited { get; set; } = DateTime.Now;
    }
}
