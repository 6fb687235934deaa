/*
 * Presents one PBS claim record, held as an ExplanationOfBenefit, as display strings for the UI.
 * Every property is recomputed on each read from Medication. Most of them call PBSItemsConverter
 * and fall back to "Unavailable" when it returns null, while ServicedDate and Quantity read the
 * first entry of Item directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MobileHR.Data.Model;

namespace MobileHR.Model
{
    public class PBSItemsModel
    {
        /// <summary>
        /// Falls back from the brand name to GenericMedicationName, so a record without a brand
        /// still shows its generic name.
        /// </summary>
        public string DisplayName => Data.Converter.PBSItemsConverter.MedicationBrandName(Medication) ?? GenericMedicationName ?? "Unavailable";

        public string MedicationName => Data.Converter.PBSItemsConverter.MedicationBrandName(Medication) ?? "Unavailable";

        public string ManufacturerName => Data.Converter.PBSItemsConverter.ManufacturerName(Medication) ?? "Unavailable";

        public string Product => Data.Converter.PBSItemsConverter.ProductName(Medication) ?? "Unavailable";

        public string DateWritten => Data.Converter.PBSItemsConverter.DateWritten(Medication) ?? "Unavailable";


        public string GenericMedicationName => Data.Converter.PBSItemsConverter.MedicationGenericName(Medication) ?? "Unavailable";

        /// <summary>
        /// A null or empty Item list gives null. An item whose ServicedDate is null gives
        /// DateTime.MinValue instead, because GetValueOrDefault is applied before the lifted
        /// conversion.
        /// </summary>
        public DateTime? ServicedDate => Medication.Item?.FirstOrDefault()?.ServicedDate.GetValueOrDefault();
        /// <summary>
        /// A null ServicedDate is formatted as DateTime's default value, which renders as
        /// "01/01/0001".
        /// </summary>
        public string ServicedDateAsString => ServicedDate.GetValueOrDefault().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "Unavailable";

        /// <summary>
        /// Only the first item's quantity is shown, even when the record holds several items.
        /// </summary>
        public string Quantity => Medication.Item?.FirstOrDefault()?.Quantity?.Value?.ToString() ?? "Unavailable";

        public string Repeats => Data.Converter.PBSItemsConverter.Repeats(Medication) ?? "Unavailable" ?? "";

        public string Code => Data.Converter.PBSItemsConverter.MedicationCode(Medication) ?? "Unavailable" ?? "";

        public ExplanationOfBenefit Medication { get; set; }

        public PBSItemsModel(ExplanationOfBenefit medication)
        {
            Medication = medication;
        }
    }
}
