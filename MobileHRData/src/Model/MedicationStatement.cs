/*
 * A statement of medication use that names the medication as a coded concept or a reference, with
 * dosage text, reason, effective and asserted dates, and a nullable status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MobileHR.Data.Model
{
    public class MedicationStatement : DomainResource
    {
        public CodeableConcept MedicationCodeableConcept { get; set; }
        public List<Dosage> Dosage { get; set; }
        public Reference MedicationReference { get; set; }
        public CodeableConcept ReasonForUseCodeableConcept { get; set; }

        public DateTime? EffectiveDateTime { get; set; }

        public DateTime? DateAsserted { get; set; }

        public MedicationStatementStatus? Status { get; set; }
    }
}
