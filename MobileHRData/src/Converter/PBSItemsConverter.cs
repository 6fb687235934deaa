/*
 * Builds display strings for ExplanationOfBenefit, MedicationOrder and MedicationDispense records.
 * GetContainedResource fetches the first contained Medication, Organization or MedicationOrder,
 * and the Extension readers pull values from it. Fallbacks differ between methods: some return
 * "Unavailable" when nothing is found, while others return null or an empty string.
 */
using System.Globalization;
using System.Linq;
using MobileHR.Data.Model;
using Newtonsoft.Json;

namespace MobileHR.Data.Converter
{
    public static class PBSItemsConverter
    {
        /// <summary>
        /// Gives null when nothing is found, unlike the MedicationDispense overload, which gives
        /// "Unavailable".
        /// </summary>
        public static string MedicationBrandName(this ExplanationOfBenefit explanationOfBenefit)
        {
            return explanationOfBenefit?.GetContainedResource<Medication>()?.Extension?.MedicationBrandName();
        }

        public static string MedicationBrandName(this MedicationOrder medicationOrder)
        {
            return medicationOrder?.GetContainedResource<Medication>()?.Extension?.MedicationBrandName();
        }
        
        public static string MedicationBrandName(this MedicationDispense medicationDispense)
        {
            return medicationDispense?.GetContainedResource<Medication>()?.Extension?.MedicationBrandName() ?? "Unavailable";
        }
        
        public static string MedicationGenericName(this MedicationOrder medicationOrder)
        {
            return medicationOrder?.GetContainedResource<Medication>()?.Extension?.MedicationGenericName() ?? "Unavailable";
        }
        
        public static string MedicationGenericName(this MedicationDispense medicationDispense)
        {
            return medicationDispense?.GetContainedResource<Medication>()?.Extension?.MedicationGenericName() ?? "Unavailable";
        }
        
        public static string MedicationGenericName(this ExplanationOfBenefit explanationOfBenefit)
        {
            return explanationOfBenefit?.GetContainedResource<Medication>()?.Extension?.MedicationGenericName() ?? "Unavailable";
        }

        public static string MedicationCode(this MedicationOrder medicationOrder)
        {
            // The ?. after Coding guards only against null. An empty Coding list makes First()
            // throw InvalidOperationException.
            return medicationOrder?.GetContainedResource<Medication>()?.Code?.Coding?.First()?.Code;
        }
        
        public static string MedicationCode(this ExplanationOfBenefit explanationOfBenefit)
        {
            return explanationOfBenefit?.GetContainedResource<Medication>()?.Code?.Coding?.First()?.Code;
        }

        public static string ManufacturerName(this ExplanationOfBenefit explanationOfBenefit)
        {
            // An empty Identifier list makes First() throw; the first identifier's Value is
            // returned.
            return explanationOfBenefit?.GetContainedResource<Organization>()?.Identifier?.First()?.Value;
        }
        
        public static string ProductName(this ExplanationOfBenefit explanationOfBenefit)
        {
            // Product.Extension may be null here. MedicationProduct handles a null list and
            // returns null.
            return explanationOfBenefit?.GetContainedResource<Medication>()?.Product?.Extension.MedicationProduct();
        }
        
        public static string ProductStrength(this MedicationOrder medicationOrder)
        {
            return medicationOrder?.GetContainedResource<Medication>()?.Product?.Extension.MedicationProductStrength();
        }
        
        public static string ProductStrength(this MedicationDispense medicationDispense)
        {
            return medicationDispense?.GetContainedResource<Medication>()?.Product?.Extension.MedicationProductStrength();
        }

        public static string GetPrescriptionId(this MedicationDispense medicationDispense)
        {
            // The dispense itself must be non-null, because AuthorizingPrescription is read
            // without ?.; only the first authorizing reference is used.
            var prescriptionReference = medicationDispense.AuthorizingPrescription?.FirstOrDefault()?.ReferenceString;
            if (prescriptionReference == null)
                return null;
            
            // Keeps the text after the first "/": "MedicationOrder/123" gives "123". A reference
            // without "/" gives an IndexOf of -1, plus 1 is 0, so the whole string is returned.
            return prescriptionReference.Substring(prescriptionReference.IndexOf("/") + 1);
        }

        public static string DateWritten(this ExplanationOfBenefit explanationOfBenefit)
        {
            var medOrder = explanationOfBenefit?.GetContainedResource<MedicationOrder>();
            var dateWritten = medOrder?.DateWritten;
            if (dateWritten == null)
                return null;

            // Formats as day/month/four-digit year. The invariant culture keeps "/" as the
            // separator whatever the device locale.
            return dateWritten.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        public static string Repeats(this ExplanationOfBenefit explanationOfBenefit)
        {
            var medOrder = explanationOfBenefit?.GetContainedResource<MedicationOrder>();
            // The interpolation never returns null. A count of 3 gives "3", and a missing order or
            // count gives "".
            return $"{medOrder?.DispenseRequest?.NumberOfRepeatsAllowed}";
        }

        public static string ProductForm(this MedicationOrder medicationOrder)
        {
            var product = medicationOrder?.GetContainedResource<Medication>()?.Product;
            // Uses the form's Text first, then a user-selected coding, then the first coding.
            return product?.Form?.CodeableConceptDisplayName();
        }

        public static string ProductForm(this MedicationDispense medicationDispense)
        {
            var product = medicationDispense?.GetContainedResource<Medication>()?.Product;
            return product?.Form?.CodeableConceptDisplayName();
        }
    }
}
