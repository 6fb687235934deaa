/*
 * One medication dispensing, with handover time, quantity, optional repeat count, dosage
 * instructions and references to authorizing prescriptions; nullable fields stay null when absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class MedicationDispense : DomainResource
    {
        public DateTime? WhenHandedOver { get; set; }

        public SimpleQuantity Quantity { get; set; }

        public int? NumberOfRepeatsAllowed { get; set; }

        public List<DosageInstruction> DosageInstruction { get; set; }

        public List<Reference> AuthorizingPrescription { get; set; }

    }
}
