/*
 * A contact value with its system, use, optional rank and period; nullable fields stay null when
 * absent.
 */
namespace MobileHR.Data.Model
{
    public class ContactPoint : Element
    {
        public ContactPointSystem? System { get; set; }
        public string Value { get; set; }
        public UseCode? Use { get; set; }

        public int? Rank { get; set; }

        public Period Period { get; set; }
    }
}
