/*
 * Data shape for a person linked to a patient: a reference to that patient, relationship, name,
 * contact points, optional gender, an unparsed birth date, addresses, a single photo and a period.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class RelatedPerson : DomainResource
    {
        public List<Identifier> Identifier { get; set; }
        public ResourceReference Patient { get; set; }
        public CodeableConcept Relationship { get; set; }
        public HumanName Name { get; set; }
        public List<ContactPoint> Telecom { get; set; }
        public AdministrativeGender? Gender { get; set; }
        public string BirthDate { get; set; }
        public List<Address> Address { get; set; }
        public Attachment Photo { get; set; }
        public Period Period { get; set; }
    }
}
