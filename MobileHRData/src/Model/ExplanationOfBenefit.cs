/*
 * Describes a benefit explanation for a patient, with links to service, quantity, prescription,
 * provider and coverage, plus a list of billed items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MobileHR.Data.Model
{
    public class ExplanationOfBenefit : DomainResource
    {
        public Reference PatientReference { get; set; }
        public List<Identifier> Identifier { get; set; }
        public Coding Service { get; set; }
        public SimpleQuantity Quantity { get; set; }
        public Identifier PrescriptionIdentifier { get; set; }
        public Reference PrescriptionReference { get; set; }
        public Reference ProviderReference { get; set; }
        public CoverageLink Coverage { get; set; }
        public List<ExplanationOfBenefitItem> Item { get; set; }
        
        /// <summary>
        /// Links coverage by an identifier, by a reference, or both.
        /// </summary>
        public class CoverageLink
        {
            public Identifier ConverageIdentifier { get; set; }
            public Reference ConverageReference { get; set; }
        }
    }
}
