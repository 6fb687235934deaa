/*
 * Presents a medication order together with the dispenses recorded against it. One constructor
 * wraps a real MedicationOrder and leaves Dispenses empty. The other builds a MedicationOrder from
 * a group of dispenses that have no linked order and sets FakePrescription. Display properties
 * delegate names, strength, form and code to PBSItemsConverter. They also combine the dispense
 * count with the allowed repeats, so two dispenses against five repeats give "(2 of 5)".
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;

namespace MobileHR.Model
{
    public class PrescriptionModel
    {
        public string DateWritten => Prescription?.DateWritten?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "Unavailable";

        public string GenericName => PBSItemsConverter.MedicationGenericName(Prescription);

        /// <summary>
        /// When the repeat count is unknown the text reads like "(1 of ?)".
        /// </summary>
        public string GenericNameDispenseCount => $"{PBSItemsConverter.MedicationGenericName(Prescription)} ({Dispenses.Count} of {Repeats})";

        public string RepeatCount => $"({Dispenses.Count} of {Repeats})";

        public string BrandName => PBSItemsConverter.MedicationBrandName(Prescription) != null ? PBSItemsConverter.MedicationBrandName(Prescription) : "Unavailable";

        public string Strength => PBSItemsConverter.ProductStrength(Prescription);

        public string Form => PBSItemsConverter.ProductForm(Prescription);


        /// <summary>
        /// Only the first dosage instruction's route is used, and the property is null when there
        /// is none.
        /// </summary>
        public string Route => Prescription.DosageInstruction?.FirstOrDefault()?.Route != null ? ExtensionConverter.CodeableConceptDisplayName(Prescription.DosageInstruction?.FirstOrDefault().Route) : null;

        /// <summary>
        /// Reads the value of the first extension on the dispense quantity, not the quantity's own
        /// value. It is null if any link in the chain is missing.
        /// </summary>
        public string Supply => Prescription?.DispenseRequest?.Quantity?.Extension?.FirstOrDefault()?.Value?.ToString();

        /// <summary>
        /// Zero and missing are both shown as "?", so an order recorded as allowing no repeats
        /// looks the same as one with no repeat count.
        /// </summary>
        public string Repeats => Prescription?.DispenseRequest?.NumberOfRepeatsAllowed == null
            || Prescription?.DispenseRequest?.NumberOfRepeatsAllowed == 0
                ? "?"
                : Prescription.DispenseRequest.NumberOfRepeatsAllowed.ToString();

        public string Directions => Prescription?.DosageInstruction?.FirstOrDefault()?.Text;

        public string MedOrderRef => Prescription?.Id;


        /// <summary>
        /// Takes the first dispense in list order, which is not necessarily the earliest handover.
        /// </summary>
        public string DateSupplied => Dispenses?.FirstOrDefault()?.WhenHandedOver?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "Unavailable";


        public string ReasonCode => (Prescription.ReasonCode?.FirstOrDefault() != null ? ExtensionConverter.CodeableConceptDisplayName(Prescription.ReasonCode.FirstOrDefault()) : null) ?? "Unavailable";

        public string Note => Prescription?.Note?.FirstOrDefault()?.Text ?? "No additional information.";


        /// <summary>
        /// Starts as an empty list, so the count-based strings show 0 for an order wrapped by the
        /// first constructor.
        /// </summary>
        public List<MedicationDispense> Dispenses { get; set; } = new List<MedicationDispense>();


        public string Code => PBSItemsConverter.MedicationCode(Prescription);


        public string Text
        {
            get
            {
                // Produces the same text as GenericNameDispenseCount.
                return $"{PBSItemsConverter.MedicationGenericName(Prescription)} {$"({Dispenses.Count} of {Repeats})"}";
            }
        }

        public string Detail => Prescription?.DosageInstruction?.FirstOrDefault()?.Text;

        /// <summary>
        /// Set to true only by the constructor that builds an order from unlinked dispenses.
        /// </summary>
        public bool FakePrescription { get; set; } = false;

        public MedicationOrder Prescription { get; set; }


        public PrescriptionModel(MedicationOrder prescription)
        {
            Prescription = prescription;
        }

        /// <summary>
        /// The sequence must not be empty: First throws InvalidOperationException on an empty list,
        /// and ToList throws ArgumentNullException on null.
        /// </summary>
        public PrescriptionModel(IEnumerable<MedicationDispense> unlinkedDispenseItems)
        {
            Dispenses = unlinkedDispenseItems.ToList();

            //all the same, will only display the first one anyway
            MedicationDispense firstDispense = Dispenses.First();
            // Medication, dosage and contained resources are copied from the first dispense. This
            // initializer sets no Id, DateWritten, ReasonCode or Note, so MedOrderRef,
            // DateWritten, ReasonCode and Note depend on MedicationOrder's own defaults.
            Prescription = new MedicationOrder
            {
                MedicationReference = firstDispense.AuthorizingPrescription?.FirstOrDefault(),
                DispenseRequest = new DispenseRequest
                {
                    NumberOfRepeatsAllowed = firstDispense.NumberOfRepeatsAllowed ?? 0
                },
                Contained = firstDispense.Contained,
                DosageInstruction = firstDispense.DosageInstruction
            };
            FakePrescription = true;
        }
    }
}
