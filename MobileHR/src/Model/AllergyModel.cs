/*
 * Wraps an AllergyIntolerance record and exposes display-ready strings for it. Each value is
 * computed from the wrapped Allergy every time it is read, not stored. Missing values fall back to
 * fixed text such as "Unavailable". RecordedDateAsString builds on RecordedDate, which parses the
 * record's date string.
 */
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Model;
using System;
using System.Linq;

namespace MobileHR.Model
{
	public class AllergyModel
	{
		public string Type => Allergy.Type?.ToString() ?? "Allergy";
		public string Substance => Allergy.Substance?.CodeableConceptDisplayName() ?? "Unavailable";

		public string Category => Allergy.Category?.ToString() ?? "Unavailable";

		public string Status => Allergy.Status?.ToString() ?? "Unavailable";

		public string Criticality => Allergy.Criticality?.ToString() ?? "Unavailable";

		public string Detail
		{
			get
			{
				// Counts reactions to pick a format; for example, five descriptions give
				// "Reactions: a, b, c..." with only the first three shown.
				int rCount = Allergy.ManifestationDescriptions().Count();

				if(rCount == 0)
                {
					return "No reactions specified.";
                }
				else if( rCount == 1)
                {
					return "Reaction: " + Allergy.ManifestationDescriptions().First();
                }
				else if(rCount <= 3)
                {
					return "Reactions: " + string.Join(", ", Allergy.ManifestationDescriptions());
                }
                else
                {
					return "Reactions: " + string.Join(", ", Allergy.ManifestationDescriptions().Take(3)) + "...";
                }

			}

		}

		public string FullReactions
        {
			get
            {
				return Allergy.ManifestationDescriptions()
						== Enumerable.Empty<string>() ? "Unavailable": String.Join("\n", Allergy.ManifestationDescriptions());
            }
        }

		public string Note
		{
			get
			{
				// This is null when the allergy has no Reaction list, and the check below treats
				// that like having no notes. Otherwise the note texts from every reaction are
				// joined with commas.
				var note = Allergy.Reaction?.Where(reaction => reaction.Note != null);
				if (note != null && note.Any())
					return string.Join(", ", note.SelectMany(reactions => reactions.Note.Select(m => m.Text)));
				else
					return "No additional information";
			}

		}

		public string LastOccurrence => Allergy.LastOccurrence?.ToString("dd/MM/yyyy") ?? "Unavailable";
	    public DateTime? RecordedDate { 
			get
            {
				DateTime time;
                // Parses using the current culture's settings. A missing or unparsable date gives
                // null instead of throwing.
                if (DateTime.TryParse(Allergy.RecordedDate, out time))
                {
					return time;
                }
                else
                {
					return null;
                }

			}
		}

		public string RecordedDateAsString { 
			get
            {
				if (RecordedDate == null)
                {
					return "Unavailable";
                }
                else
                {
					return RecordedDate.Value.ToString("dd MMMM yyyy");
                }
            }
        }


		public AllergyIntolerance Allergy { get; set; }

		public AllergyModel(AllergyIntolerance allergy)
		{
			Allergy = allergy;
		}
	}
}
