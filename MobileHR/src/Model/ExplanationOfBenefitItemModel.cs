/*
 * Wraps an optional benefit item paired with its source for display. The date and description come
 * from converters applied to the item and are null when no data is set. The practitioner fields
 * fall back to "Unavailable".
 */
namespace MobileHR.Model
{
    using MobileHR.Data.Model;
	using MobileHR.Data.Converter;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ExplanationOfBenefitItemModel
	{
		public string? Date => Data.HasValue ? ExplanationOfBenefitConverter.ServiceDateRange(Data.Value.Item) : null;

		public string? ServiceDescription => Data.HasValue ? ExplanationOfBenefitConverter.ServiceDescription(Data.Value.Item) : null;

		public string? PractitionerName => Data?.Source?.PractitionerName() ?? "Unavailable";

		public string? PractitionerGender => Data?.Source?.PractitionerGender() ?? "Unavailable";

		public string? PractitionerRole => Data?.Source?.PractitionerRole() ?? "Unavailable";

		/// <summary>
		/// Built from PractitionerName, so it reads "By Unavailable" when no practitioner is known.
		/// </summary>
		public string Detail => $"By {PractitionerName}";

		public ExplanationOfBenefitItemWithSource? Data { get; set; }

		public ExplanationOfBenefitItemModel(ExplanationOfBenefitItemWithSource data) => Data = data;
    }
}
