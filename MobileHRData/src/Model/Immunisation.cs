/*
 * Holds one immunisation and derives display strings from it: a date-and-target line, a cancelled
 * flag, a combined name and a formatted date. Each is computed afresh on every read.
 */
using System;
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class Immunisation
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public DateTime? Date { get; set; }
        public string Against { get; set; }
        public string StatusCode { get; set; }
        public string Reason { get; set; }

        public string Detail
        {
            get
            {
                // Without a date, only the Against value is returned.
                if (!Date.HasValue)
                {
                    return Against;
                }
                // The slashes take the current culture's date separator; for example, 5 March 2020
                // with Against set to Measles gives 05/03/2020 | Measles.
                return $"{Date.Value:dd/MM/yyyy} | {Against}";
            }
        }

        public bool IsCancelled
        {
            get
            {
                // ToLower uses the current culture; a null status gives false.
                return StatusCode?.ToLower() == "cancelled";
            }
        }

        public string AgainstParenthesesName
        {
            get
            {
                bool hasAgainst = !string.IsNullOrEmpty(Against);
                bool hasName = !string.IsNullOrEmpty(Name);

                // For example, Against Measles with Name MMR gives Measles (MMR); when the two are
                // equal, Name alone is returned.
                if (hasName && hasAgainst && Name != Against)
                {
                    return $"{Against} ({Name})";
                }
                if (hasName)
                {
                    return Name;
                }
                if (hasAgainst)
                {
                    return Against;
                }
                return "Unknown immunisation";
            }
        }


        public string FormattedDate
        {
            get
            {
                if (!Date.HasValue)
                {
                    return $"no date";
                }

                return $"{Date.Value:dd/MM/yyyy}";
            }
        }
    }
}
