/*
 * Formats contacts as one-line summaries of name, telecom values and relationship labels;
 * GetContacts maps ContactDetails over a list in order, one string per contact.
 */
using MobileHR.Data.Model;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace MobileHR.Data.Converter
{
    public static class ContactConverter
    {
        public static string ContactDetails(this Contact contact)
        {
            if (contact != null)
            {
                // If FullName gives "Jo Smith", telecom values "111" and "222" plus one
                // relationship "Parent" produce "Jo Smith : 111, 222 Relation: Parent".
                string contents = contact.Name.FullName() + " : " + string.Join(", ", contact.Telecom.Select(t => t.Value));
                // Each relationship adds its own "Relation: " label and text.
                foreach (var relation in contact.Relationship)
                {
                    contents += " Relation: " + relation.Text;
                }
                return contents;
            }

            // A null contact still yields a string, so GetContacts keeps one entry per list item.
            return "Contact unknown";
        }

        public static List<string> GetContacts(this List<Contact> contactList)
        {
            var list = new List<string>();
            foreach (var contact in contactList)
            {
                list.Add(ContactDetails(contact));
            }
            return list;
        }

    }
}
