/*
 * Data shape for a practitioner. Unlike Patient, Active and Gender are non-nullable, so a missing
 * value reads as false or the enum's default. The birth date stays an unparsed string, and roles,
 * qualifications and communication concepts are lists.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Practitioner : DomainResource
    {
        public List<Identifier> Identifier { get; set; }
        public bool Active { get; set; }
        public List<HumanName> Name { get; set; }
        public List<ContactPoint> Telecom { get; set; }
        public List<Address> Address { get; set; }
        public AdministrativeGender Gender { get; set; }
        public string BirthDate { get; set; }
        public List<Attachment> Photo { get; set; }
        public List<PractitionerRole> PractitionerRole { get; set; }
        public List<Qualification> Qualification { get; set; }
        public List<CodeableConcept> Communication { get; set; }
    }
}
