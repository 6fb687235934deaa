using System;
using System.Collections.Generic;
using System.Linq;
using MobileHR.Data.Model;

namespace MobileHR.Data.Converter
{
    public static class HumanNameConverter
    {
        /// <summary>
        /// Returns null for a null list so callers can filter it out along with empty strings.
        /// </summary>
        public static string JoinIfNotNull(string separator, IEnumerable<string> values)
        {
            if (values == null)
                return null;
            return string.Join(separator, values);
        }

        public static string FullName(this HumanName humanName)
        {
            // Text is used as is, even when empty, since only null falls through to the parts.
            if (humanName.Text != null)
                return humanName.Text;
                
            List<string> names = new List<string>()
            {
                JoinIfNotNull(" ", humanName.Prefix),
                JoinIfNotNull(" ", humanName.Given),
                JoinIfNotNull(" ", humanName.Family)
            };
            // Parts that are null or empty are skipped, so a name with only a family name "Smith"
            // gives "Smith" with no leading spaces.
            return string.Join(" ", names.Where(s => !string.IsNullOrEmpty(s)));
        }
        
        /// <summary>
        /// Uses the first given name and first family name only, e.g. Given ["Jane","Ann"], Family
        /// ["Smith"] gives "JS".
        /// </summary>
        public static string Initials(this HumanName humanName)
        {
            List<string> names = new List<string>();
            // An empty first given name would throw here, because Substring(0, 1) needs at least
            // one character.
            names.Add(humanName?.Given?.FirstOrDefault()?.Substring(0, 1));
            names.Add(humanName?.Family?.FirstOrDefault()?.Substring(0, 1));
            return string.Join("", names.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>
        /// An empty list gives null; a null list throws at once.
        /// </summary>
        public static string PrimaryName(this List<HumanName> nameList)
        {
            // there may be multiple names, only one is marked as "usual" name.
            var primaryName = nameList.FirstOrDefault(n => n.Use == NameUse.Usual);
            // if nothing marked as usual, just grab the first name in the list
            return (primaryName == null ? nameList.FirstOrDefault()?.FullName() : primaryName.FullName());
        }

        public static string PrimaryNameGiven(this List<HumanName> nameList)
        {
            // there may be multiple names, only one is marked as "usual" name.
            var primaryName = nameList.FirstOrDefault(n => n.Use == NameUse.Usual);
            // if nothing marked as usual, just grab the first name in the list
            return (primaryName == null ? nameList.FirstOrDefault()?.GivenNames() : primaryName.GivenNames());
        }

        public static string PrimaryNameSurname(this List<HumanName> nameList)
        {
            // there may be multiple names, only one is marked as "usual" name.
            var primaryName = nameList.FirstOrDefault(n => n.Use == NameUse.Usual);
            // if nothing marked as usual, just grab the first name in the list
            return (primaryName == null ? nameList.FirstOrDefault()?.Surnames() : primaryName.Surnames());
        }

        public static string PrimaryNamePrefix(this List<HumanName> nameList)
        {
            // there may be multiple names, only one is marked as "usual" name.
            var primaryName = nameList.FirstOrDefault(n => n.Use == NameUse.Usual);
            // if nothing marked as usual, just grab the first name in the list
            return (primaryName == null ? nameList.FirstOrDefault()?.PrefixName() : primaryName.PrefixName());
        }
        
        /// <summary>
        /// The list holds one item, so the filter only turns a null Given into an empty string.
        /// </summary>
        public static string GivenNames(this HumanName humanName)
        {
            List<string> names = new List<string>()
            {
                JoinIfNotNull(" ", humanName.Given)
            };
            return string.Join(" ", names.Where(s => !string.IsNullOrEmpty(s)));
        }
        
        public static string Surnames(this HumanName humanName)
        {
            List<string> names = new List<string>()
            {
                JoinIfNotNull(" ", humanName.Family)
            };
            return string.Join(" ", names.Where(s => !string.IsNullOrEmpty(s)));
        }
        
        public static string PrefixName(this HumanName humanName)
        {
            List<string> names = new List<string>()
            {
                JoinIfNotNull(" ", humanName.Prefix)
            };
            return string.Join(" ", names.Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
