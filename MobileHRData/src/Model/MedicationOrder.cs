/*
 * A prescription order with a medication reference, date written, dispense request, dosage
 * instructions, reason codes and notes. DateWritten is nullable, so a missing date stays null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class MedicationOrder : DomainResource
    {
        public Reference MedicationReference { get; set; }
        public DateTime? DateWritten { get; set; }
        public DispenseRequest DispenseRequest { get; set; }
        public List<DosageInstruction> DosageInstruction { get; set; }
        public List<CodeableConcept> ReasonCode { get; set; }
        public List<Annotation> Note { get; set; }
    }
}
