/*
 * Data shape for a patient record with plain settable properties. Nullable flags, gender and birth
 * count let an absent value stay distinct from false or zero. Birth and deceased dates are kept as
 * raw strings, not parsed. Deceased and multiple-birth each have both a boolean and a second form,
 * and care providers and the managing organisation use ResourceReference rather than Reference.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Patient : DomainResource
    {
        public List<Identifier> Identifier { get; set; }
        public bool? Active { get; set; }
        public List<HumanName> Name { get; set; }
        public List<ContactPoint> Telecom { get; set; }
        public AdministrativeGender? Gender { get; set; }
        public string BirthDate { get; set; }
        public bool? DeceasedBoolean { get; set; }
        public string DeceasedDateTime { get; set; }
        public List<Address> Address { get; set; }
        public CodeableConcept MaritableStatus { get; set; }
        public bool? MultipleBirthBoolean { get; set; }
        public int? MultipleBirthInteger { get; set; }
        public List<Attachment> Photo { get; set; }
        public List<Contact> Contact { get; set; }
        public Animal Animal { get; set; }
        public List<Communication> Communication { get; set; }
        public List<ResourceReference> CareProvider { get; set; }
        public ResourceReference ManagingOrganization { get; set; }
        public List<Link> Link { get; set; }
    }
}
