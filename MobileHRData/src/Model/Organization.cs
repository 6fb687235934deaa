/*
 * Data shape for an organisation: identifiers, active flag, type, name, contact points, addresses,
 * a parent link and a list of contact entries, each with a purpose, a name, contact points and one
 * address. All are plain settable properties with no checks.
 */
using System;
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Organization : DomainResource
    {
        public List<Identifier> Identifier { get; set; }
        public bool? Active { get; set; }
        public CodeableConcept Type { get; set; }
        public string Name { get; set; }
        public List<ContactPoint> Telecom { get; set; }
        public List<Address> Address { get; set; }
        public Reference PartOf { get; set; }
        public List<OrganizationContact> Contact { get; set; }
    }
    public class OrganizationContact
    {
        public CodeableConcept Purpose { get; set; }
        public HumanName Name { get; set; }
        public List<ContactPoint> Telecom { get; set; }
        public Address Address { get; set; }
    }
}
