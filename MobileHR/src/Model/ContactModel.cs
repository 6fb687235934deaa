/*
 * Wraps a Contact, exposing its name and first phone value for display.
 */
using System.Linq;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;

namespace MobileHR.Model
{
    public class ContactModel
    {
		public string Name => SourceContact.Name.FullName();
		/// <summary>
		/// Uses the first telecom entry; an empty Telecom makes First() throw.
		/// </summary>
		public string Phone => SourceContact.Telecom.First().Value;
		public Contact SourceContact { get; set; }

		public ContactModel(Contact contact)
        {
			SourceContact = contact;
        }

    }
}
