/*
 * Wraps a MedicationStatement and derives display text from it on each read. Names come from
 * codeable concept display names, and dates are formatted dd/MM/yyyy in the invariant culture. A
 * missing reason or date reads "Unavailable".
 */
namespace MobileHR.Model
{
    using MobileHR.Data.Converter;
    using MobileHR.Data.Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Linq;

    public class MedicationStatementModel
	{
		public string? MedicationName => Statement.MedicationCodeableConcept?.CodeableConceptDisplayName();

		/// <summary>
		/// Uses the text of the first dosage entry; it is null when the list is null or empty.
		/// </summary>
		public string? Dosage => Statement.Dosage?.FirstOrDefault()?.Text;
		
		public string? ReasonForUse => Statement.ReasonForUseCodeableConcept?.CodeableConceptDisplayName() ?? "Unavailable";

        public string? EffectiveDateTime => Statement.EffectiveDateTime?.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) ?? "Unavailable";

        public string? DateAsserted => Statement.DateAsserted?.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) ?? "Unavailable";

		/// <summary>
		/// Mirrors ReasonForUse, so it is "Unavailable" rather than null when no reason exists.
		/// </summary>
		public string Detail => ReasonForUse;

		public string? Status => $"{Statement.Status}" ?? "Unknown";

		public MedicationStatement Statement { get; set; }

		public MedicationStatementModel(MedicationStatement statement) => Statement = statement;
    }
}
