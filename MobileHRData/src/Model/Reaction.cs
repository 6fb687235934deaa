/*
 * Data shape for one reaction within an allergy record: substance, manifestations, description,
 * onset, exposure route and notes. Certainty and severity are nullable nested enums, so an unset
 * value stays null rather than reading as the first member, Unlikely or Mild.
 */
using System;
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Reaction : BackboneElement
    {
        public CodeableConcept Substance { get; set; }
        public AllergyIntoleranceCertainty? Certainty { get; set; }
        public List<CodeableConcept> Manifestation { get; set; }
        public string Description { get; set; }
        public DateTime? Onset { get; set; }
        public AllergyIntoleranceSeverity? Severity { get; set; }
        public CodeableConcept ExposureRoute { get; set; }
        public List<Annotation> Note { get; set; }

        public enum AllergyIntoleranceCertainty
        {
            Unlikely,
            Likely,
            Confirmed,
        }

        public enum AllergyIntoleranceSeverity
        {
            Mild,
            Moderate,
            Severe,
        }
    }
}
