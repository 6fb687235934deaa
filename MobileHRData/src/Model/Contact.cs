/*
 * Describes a contact party through its relationships, name, telecom entries, one address,
 * optional gender, an organization reference and the period it applies to.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Contact : BackboneElement
    {
        public List<CodeableConcept> Relationship { get; set; }
        public HumanName Name { get; set; }
        public List<ContactPoint> Telecom { get; set; }
        public Address Address { get; set; }
        public AdministrativeGender? Gender { get; set; }
        public ResourceReference Organization { get; set; }
        public Period Period { get; set; }
    }
}
