/*
 * Wraps a MedicationDispense and turns it into display strings. Each property is recomputed from
 * the wrapped Dispense on every read, using the converter helpers or the dispense's own fields.
 * The generic name and repeats fall back to "Unavailable", while the other values stay null when
 * missing.
 */
namespace MobileHR.Model
{
    using MobileHR.Data.Model;
	using MobileHR.Data.Converter;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Linq;

    public class DispenseModel
	{
		public string? WhenHandedOver => Dispense.WhenHandedOver?.ToString("dd/MM/yyyy");

		public MedicationDispense Dispense { get; set; }

        public DispenseModel(MedicationDispense dispense) => Dispense = dispense;

        public string GenericName
		{
			get
			{
                	var name = PBSItemsConverter.MedicationGenericName(Dispense);
                	return name != null ? name : "Unavailable";
			}
		}

		public string BrandName
		{
			get
			{
                	return PBSItemsConverter.MedicationBrandName(Dispense);
			}
		}

		public string? Strength => PBSItemsConverter.ProductStrength(Dispense);

		public string? Form => PBSItemsConverter.ProductForm(Dispense);

		public string? Supply => Dispense.Quantity?.Extension?.First().Value?.ToString();

		/// <summary>
		/// A null repeat count shows "Unavailable"; otherwise the number is shown as text, so 5
		/// shows "5".
		/// </summary>
		public string? Repeats => Dispense.NumberOfRepeatsAllowed != null ? $"{Dispense?.NumberOfRepeatsAllowed}" : "Unavailable";

		public string? Directions => Dispense.DosageInstruction?.First().Text;

		public string? Dosage => Dispense.DosageInstruction?.FirstOrDefault()?.Text;

        public string? DispenseSeqNum
        {
            get
            {
                var extensions = Dispense.Extension;
                var num = extensions is null ? null : ExtensionConverter.DispenseSeqNum(extensions);
                // A missing sequence number, or "1", is the first supply. Any other number n is
                // repeat n−1, so "3" shows "Repeat 2", and text that does not parse shows
                // "Unknown".
                if (num is null || num == "1")
                    return "Original Dispense";

                if (int.TryParse(num, out var n))
                    return $"Repeat {n - 1}";

                return "Unknown";
            }
        }
    }
}
