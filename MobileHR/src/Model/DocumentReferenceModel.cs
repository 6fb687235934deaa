/*
 * Wraps a DocumentReference for display. The converter supplies the description and author, and a
 * missing author reads "Unknown author". The created date is formatted dd/MM/yyyy in the invariant
 * culture, or is null when absent.
 */
namespace MobileHR.Model
{
    using MobileHR.Data.Model;
	using MobileHR.Data.Converter;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class DocumentReferenceModel
	{
		public string Text => string.Format(DocumentReferenceConverter.GetDescription(SourceDocument));

		public string Detail => string.Format("By " + (DocumentReferenceConverter.AuthorName(SourceDocument) ?? "Unknown author"));
		public string? Date => SourceDocument.Created?.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

		public DocumentReference SourceDocument { get; set; }

		public DocumentReferenceModel(DocumentReference document) => SourceDocument = document;
    }
}
