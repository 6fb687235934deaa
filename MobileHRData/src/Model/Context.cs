/*
 * Describes the clinical context around a document: its encounter, events, period, facility type,
 * practice setting, source patient information and related references.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Context : BackboneElement
    {
        public Reference Encounter { get; set; }
        public List<CodeableConcept> Event { get; set; }
        public Period Period { get; set; }
        public CodeableConcept FacilityType { get; set; }
        public CodeableConcept PracticeSetting { get; set; }
        public Reference SourcePatientInfo { get; set; }
        public List<Related> Related { get; set; }
    }
}
