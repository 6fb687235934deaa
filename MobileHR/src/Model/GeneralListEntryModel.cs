namespace MobileHR.Model
{
	using MobileHR.Data;
	using MobileHR.Data.Converter;
	using MobileHR.Data.Model;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;

    /// <summary>
    /// A model with support for showing a general list entry on the home page in the <see cref="ViewModel.GeneralListViewModel"/>.
    /// Instances of this model are also pushed into the <see cref="ViewModel.ItemDetailViewModel"/>,
    /// so the models may hold the source object as appropriate.
    /// </summary>
	public class GeneralListEntryModel
	{
        /// <summary>
        /// The main text to show on the list entry.
        /// </summary>
		public string? Title { get; set; }

        /// <summary>
        /// The secondary text to show on the list entry.
        /// </summary>
		public string? Subtitle { get; set; }

        /// <summary>
        /// A longer description. Shown in the detailed view when the list entry is selected.
        /// </summary>
		public string? Description { get; set; }

        /// <summary>
        /// The type of entry, such as Information, Dispense, Benefit, etc. Displayed on detail view.
        /// </summary>
		public string? Category { get; set; }

        /// <summary>
        /// The most appropriate date of data. For example, benefit entries use `ServicedDate`.
        /// </summary>
		public DateTime? Date { get; set; }

        /// <summary>
        /// The date of the list entry, in a string format. Used in presenting the data.
        /// </summary>
		public string DateTimeString => Date?.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) ?? "Unavailable";

        /// <summary>
        /// The URI for the icon to display.
        /// </summary>
		public string? IconSource { get; set; }

        /// <summary>
        /// A dictionary of key-value pairs containing relevant info about the entry.
        /// </summary>
		public List<KeyValuePair<string, string>> Attributes { get; set; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The type of item contained in this list entry. Pushed to the item detail view
        /// so the type may be read and the appropriate converters used.
        /// See: <see cref="Data.Converter"/>.
        /// </summary>
		public Type? TypeOfItem { get; set; }

        /// <summary>
        /// The item contained in this list entry. Pushed to the item detail view.
        /// </summary>
		public object? SourceItem { get; set; }

        public bool IsCancelled { get; set; }

		/// <summary>
		/// An empty entry whose fields are set by the caller.
		/// </summary>
		public GeneralListEntryModel()
		{
		}

        /// <summary>
        /// Entry for an allergy. Empty reactions show "-" and other empty fields show
        /// "Unavailable".
        /// </summary>
        public GeneralListEntryModel(AllergyModel allergy, string category)
		{
            Title = allergy.Substance;
            Description = allergy.Detail;
            Category = category;
            Date = allergy?.RecordedDate;
            IconSource = "AllAllergiesIcon";
            TypeOfItem = typeof(AllergyModel);
            SourceItem = allergy;
            Subtitle = allergy.Type;

			// A failure while building attributes is swallowed, so the entry keeps whichever
			// attributes were added before it.
			try
			{
				Attributes.Add(new KeyValuePair<string, string>("Reactions", !string.IsNullOrEmpty(allergy?.FullReactions) ? allergy?.FullReactions : "-"));
				Attributes.Add(new KeyValuePair<string, string>("Reaction Type", !string.IsNullOrEmpty(allergy?.Type) ? allergy?.Type : "Unavailable"));
				Attributes.Add(new KeyValuePair<string, string>("Recorded Date", !string.IsNullOrEmpty(allergy?.RecordedDateAsString) ? allergy?.RecordedDateAsString : "Unavailable"));
				Attributes.Add(new KeyValuePair<string, string>("Last Occurrence", !string.IsNullOrEmpty(allergy?.LastOccurrence) ? allergy?.LastOccurrence : "Unavailable"));
			}
			catch(Exception ex)
			{
				
			}
		}

		/// <summary>
		/// Entry for a clinical document. A null document gives a null title and the description
		/// "By Unknown Author".
		/// </summary>
		public GeneralListEntryModel(DocumentReference document)
		{
            Title = document != null ? DocumentReferenceConverter.GetDescription(document) : null;
            Description = "By " + ((document != null ? DocumentReferenceConverter.AuthorName(document) : null) ?? "Unknown Author");
            Date = document?.Created;
            IconSource = "AllDocsIcon";
            Category = document?.DocumentType;
            TypeOfItem = typeof(DocumentReference);
            SourceItem = document;
		}	
        
        /// <summary>
        /// Entry for an immunisation. The category and IsCancelled both come from the cancelled
        /// flag, so cancelled items can be shown differently.
        /// </summary>
        public GeneralListEntryModel(Immunisation immunisation)
        {
            Title = immunisation?.Name;
            Description = immunisation?.Against;
            Category = immunisation.IsCancelled ? "Cancelled Immunisation" : "Confirmed Immunisation";
            Date = immunisation?.Date;
            IconSource = "AllImmIcon";
            TypeOfItem = typeof(Immunisation);
            SourceItem = immunisation;
            IsCancelled = immunisation?.IsCancelled ?? false;
            Subtitle = immunisation?.Code;

            try
            {
                // The date here is formatted with the current culture, unlike DateTimeString,
                // which uses the invariant culture.
                Attributes.Add(new KeyValuePair<string, string>("Vaccination Date", Date != null ? Date.Value.ToString("dd/MM/yyyy") : "Unavailable"));
                Attributes.Add(new KeyValuePair<string, string>("Vaccinates Against", string.IsNullOrEmpty(immunisation?.Against) ? "-" : immunisation.Against));
            }
            catch (Exception ex) { }
        }

		/// <summary>
		/// Entry for a funded service, dated by the item's serviced date.
		/// </summary>
		public GeneralListEntryModel(ExplanationOfBenefitItemModel benefit)
		{
            Title = benefit.ServiceDescription;
            Description = benefit.Detail;
            Category = "Medicare/DVA Funded Service";
            Date = benefit?.Data?.Item.ServicedDate;
            IconSource = "AllBenefitsIcon";
            TypeOfItem = typeof(ExplanationOfBenefitItemModel);
            SourceItem = benefit;

            try
            {
                Attributes.Add(new KeyValuePair<string, string>("Date", Date != null ? Date.Value.ToString("dd/MM/yyyy") : "Unavailable"));
                Attributes.Add(new KeyValuePair<string, string>("Practitioner", string.IsNullOrEmpty(benefit?.PractitionerName) ? "Unavailable" : benefit.PractitionerName));
                Attributes.Add(new KeyValuePair<string, string>("Description", string.IsNullOrEmpty(benefit?.ServiceDescription) ? "Unavailable" : benefit.ServiceDescription));
            }
            catch (Exception ex) { }
        }

		/// <summary>
		/// Entry for a medication statement. Its detail line is the reason for use.
		/// </summary>
		public GeneralListEntryModel(MedicationStatementModel medication)
		{
            Title = medication.MedicationName;
            Description = medication.Detail;
            Date = medication?.Statement?.DateAsserted;
            Category = "PHS Medication";
            IconSource = "AllMedsIcon";
            TypeOfItem = typeof(MedicationStatementModel);
            SourceItem = medication;
            
            try
            {
                // A missing asserted date shows "-" here, while DateTimeString shows "Unavailable"
                // for the same entry.
                Attributes.Add(new KeyValuePair<string, string>("Date Asserted", !(medication?.Statement?.DateAsserted.HasValue ?? false) ? "-" : medication.Statement.DateAsserted.Value.ToString("dd/MM/yyyy")));
                Attributes.Add(new KeyValuePair<string, string>("Dosage", string.IsNullOrEmpty(medication?.Dosage) ? "-" : medication.Dosage));
                Attributes.Add(new KeyValuePair<string, string>("Reason for Use", string.IsNullOrEmpty(medication?.ReasonForUse) ? "-" : medication.ReasonForUse));
            }
            catch (Exception ex) { }
        }

		/// <summary>
		/// Entry for a prescription. Every empty attribute shows "-", in a fixed order for the
		/// detail view.
		/// </summary>
		public GeneralListEntryModel(PrescriptionModel prescription)
		{
            Title = prescription.Text;
            Description = prescription.Detail;
            Category = "Prescription/Dispense";
            // Uses the date written, or else the parsed date supplied; see
            // GetPrescriptionDateTime.
            Date = GetPrescriptionDateTime(prescription);
            IconSource = "AllMedsIcon";
            TypeOfItem = typeof(PrescriptionModel);
            SourceItem = prescription;
            Subtitle = prescription?.Code;

            try
            {
                Attributes.Add(new KeyValuePair<string, string>("Generic Name", string.IsNullOrEmpty(prescription?.GenericName) ? "-" : prescription.GenericName));
                Attributes.Add(new KeyValuePair<string, string>("Brand Name", string.IsNullOrEmpty(prescription?.BrandName) ? "-" : prescription.BrandName));
                Attributes.Add(new KeyValuePair<string, string>("Form", string.IsNullOrEmpty(prescription?.Form) ? "-" : prescription.Form));
                Attributes.Add(new KeyValuePair<string, string>("Strength", string.IsNullOrEmpty(prescription?.Strength) ? "-" : prescription.Strength));
                Attributes.Add(new KeyValuePair<string, string>("Route", string.IsNullOrEmpty(prescription?.Route) ? "-" : prescription.Route));
                Attributes.Add(new KeyValuePair<string, string>("Repeats", string.IsNullOrEmpty(prescription?.RepeatCount) ? "-" : prescription.RepeatCount));
                Attributes.Add(new KeyValuePair<string, string>("Quantity", string.IsNullOrEmpty(prescription?.Supply) ? "-" : prescription.Supply));
                Attributes.Add(new KeyValuePair<string, string>("Date Prescribed", string.IsNullOrEmpty(prescription?.DateWritten) ? "-" : prescription.DateWritten));
                Attributes.Add(new KeyValuePair<string, string>("Date Supplied", string.IsNullOrEmpty(prescription?.DateSupplied) ? "-" : prescription.DateSupplied));
                Attributes.Add(new KeyValuePair<string, string>("Reason for Item", string.IsNullOrEmpty(prescription?.ReasonCode) ? "-" : prescription.ReasonCode));
                Attributes.Add(new KeyValuePair<string, string>("Additional Dosage Information", string.IsNullOrEmpty(prescription?.Directions) ? "-" : prescription.Directions));
                Attributes.Add(new KeyValuePair<string, string>("Supporting Information", string.IsNullOrEmpty(prescription?.Note) ? "-" : prescription.Note));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Determines which date to use for a <see cref="PrescriptionModel"/>: the date written if present,
        /// otherwise the date supplied.
        /// </summary>
        /// <param name="prescription">The prescription to parse</param>
        /// <returns>The <see cref="DateTime"/> of the prescription, if it can be found.</returns>
        private DateTime? GetPrescriptionDateTime(PrescriptionModel prescription)
        {
            if (prescription.Prescription?.DateWritten != null)
            {
                return prescription?.Prescription?.DateWritten.Value;
            }
            else
            {
                // Parsing uses the current culture, so a string such as "03/04/2024" may read as
                // day-first or month-first depending on the device.
                bool success = DateTime.TryParse(prescription.DateSupplied, out DateTime supplied);
                if (success) return supplied;
                return null;
            }
        }

	    /// <summary>
	    /// Entry for a PBS item. The display name is the title, or the generic name when the
	    /// display name is empty.
	    /// </summary>
	    public GeneralListEntryModel(PBSItemsModel pbsItem)
        {
            Title = !string.IsNullOrEmpty(pbsItem.DisplayName) ? pbsItem.DisplayName : pbsItem.GenericMedicationName;
            Description = pbsItem.Product;
            Category = "PBS Item";
            Date = pbsItem?.ServicedDate;
            IconSource = "AllMedsIcon";
            TypeOfItem = typeof(PBSItemsModel);
            SourceItem = pbsItem;

            try
            {
                Attributes.Add(new KeyValuePair<string, string>("Generic Name", !string.IsNullOrEmpty(pbsItem?.GenericMedicationName) ? pbsItem?.GenericMedicationName : "-"));
                Attributes.Add(new KeyValuePair<string, string>("Pharmaceutical Benefit Scheme Item Code", !string.IsNullOrEmpty(pbsItem?.Code) ? pbsItem?.Code : "-"));
                Attributes.Add(new KeyValuePair<string, string>("Date Written", !string.IsNullOrEmpty(pbsItem?.DateWritten) ? pbsItem?.DateWritten : "Unavailable"));
                Attributes.Add(new KeyValuePair<string, string>("Date Serviced", !string.IsNullOrEmpty(pbsItem?.ServicedDateAsString) ? pbsItem?.ServicedDateAsString : "Unavailable"));
                Attributes.Add(new KeyValuePair<string, string>("Quantity", !string.IsNullOrEmpty(pbsItem?.Quantity) ? pbsItem?.Quantity : "Unavailable"));
                Attributes.Add(new KeyValuePair<string, string>("Repeats", !string.IsNullOrEmpty(pbsItem?.Repeats) ? pbsItem?.Repeats : "Unavailable"));
                Attributes.Add(new KeyValuePair<string, string>("Additional Information", !string.IsNullOrEmpty(pbsItem?.Product) ? pbsItem?.Product : "No additional information"));
            }
            catch (Exception ex) { }
        }
	}
}
