/*
 * One role held by a practitioner: organisation, role concept, specialities, identifiers, contact
 * points, a period, and links to a location and a healthcare service, all plain settable
 * properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class PractitionerRole : BackboneElement
    {
        public Reference Organization { get; set; }
        public CodeableConcept Role { get; set; }
        public List<CodeableConcept> Speciality { get; set; }
        public List<Identifier> Identifier { get; set; }
        public List<ContactPoint> Telecom { get; set; }
        public Period Period { get; set; }
        public Reference Location { get; set; }
        public Reference HealthcareService { get; set; }
    }
}
