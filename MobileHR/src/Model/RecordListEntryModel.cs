/*
 * Wraps a RelatedPerson so it can be shown as one entry in a record list. The name, relationship,
 * date-of-birth, age, IHI and gender strings are worked out again from that person on every read
 * and never raise change events. The immunisation list, its description and the loading flag are
 * set from outside, and each setter raises PropertyChanged only when the value really changes, so
 * bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;

namespace MobileHR.Model
{
    public class RecordListEntryModel : INotifyPropertyChanged
    {
        private List<Immunisation> _immunisations;
        private string _immunisationsDescription;
        private bool _isLoadingImmunisations;

        public string Name
        {
            get
            {
                return MobileHR.Data.Converter.HumanNameConverter.FullName(this.RelatedPerson.Name);
            }
        }

        public string GivenNames
        {
            get
            {
                return MobileHR.Data.Converter.HumanNameConverter.GivenNames(this.RelatedPerson.Name);
            }
        }

        public string RelationshipType
        {
            get
            {
                string result = ExtensionConverter.RelationshipType(this.RelatedPerson.Relationship.Extension);

                // The "Self" relationship is relabelled here, so callers never see "Self" from
                // this property.
                if (result == "Self")
                    result = "Your Record";

                return result;
            }
        }

        public string Initials
        {
            get
            {
                return HumanNameConverter.Initials(this.RelatedPerson.Name);
            }
        }

        public string DateOfBirth
        {
            get
            {
                DateTime dt;
                // TryParse uses the current culture; a birth date it cannot parse gives "Unknown",
                // and "1990-03-05" gives "05 March 1990".
                if (DateTime.TryParse(this.RelatedPerson.BirthDate, out dt))
                {
                    return string.Format("{0:dd MMMM yyyy}", dt);
                }

                return "Unknown";
            }
        }

        public string DateOfBirthAlt
        {
            get
            {
                DateTime dt;
                // Same parse as DateOfBirth with a numeric layout, so "1990-03-05" gives
                // "05/03/1990".
                if (DateTime.TryParse(this.RelatedPerson.BirthDate, out dt))
                {
                    return string.Format("{0:dd/MM/yyyy}", dt);
                }

                return "Unknown";
            }
        }

        public string Age
        {
            get
            {
                DateTime dt;
                if (DateTime.TryParse(this.RelatedPerson.BirthDate, out dt))
                {
                    return string.Format("{0} years old", CalculateAge(dt));
                }

                return "Unknown";
            }
        }

        public string IHI
        {
            get
            {
                // The regex puts a space after every full run of four characters:
                // "8003601234567890" becomes "8003 6012 3456 7890 ", and the trailing space is
                // then trimmed. With a length that is not a multiple of four, the last group is
                // shorter and has no trailing space.
                var value = Regex.Replace(MobileHR.Data.Converter.IdentifierConverter.IhiNumber(this.RelatedPerson.Identifier), ".{4}", "$0 ");
                if (value.Substring(value.Length - 1) == " ")
                    value = value.TrimEnd(' ');

                return value;
            }
        }

        public string Gender
        {
            get
            {
                return this.RelatedPerson.Gender.ToString();
            
            }
        }

        public bool IsSelf
        {
            get
            {
                // RelationshipType already turns "Self" into "Your Record", so the second test is
                // the one that matches in practice.
                return this.RelationshipType == "Self" || this.RelationshipType == "Your Record";
            }
        }

		public RelatedPerson RelatedPerson { get; set; }

        public List<Immunisation> Immunisations
        {
            get
            {
                return _immunisations;
            }
            set
            {
                // For a List this is a reference comparison, so changing items inside the same
                // list raises no event.
                if (_immunisations != value)
                {
                    _immunisations = value;
                    OnPropertyChanged(nameof(Immunisations));
                }
            }
        }

        public string ImmunisationsDescription
        {
            get
            {
                return _immunisationsDescription;
            }
            set
            {
                if (_immunisationsDescription != value)
                {
                    _immunisationsDescription = value;
                    OnPropertyChanged(nameof(ImmunisationsDescription));
                }
            }
        }

        public bool IsLoadingImmunisations
        {
            get
            {
                return _isLoadingImmunisations;
            }
            set
            {
                if (_isLoadingImmunisations != value)
                {
                    _isLoadingImmunisations = value;
                    OnPropertyChanged(nameof(IsLoadingImmunisations));
                }
            }
        }

        /// <summary>
        /// Every derived getter dereferences RelatedPerson, so it must be set before any of them is
        /// read.
        /// </summary>
        public RecordListEntryModel(RelatedPerson relatedPerson)
        {
            this.RelatedPerson = relatedPerson;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call means raising the event with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static int CalculateAge(DateTime dateOfBirth)
        {
            int age = 0;
            // Calculate the age.
            age = DateTime.Now.Year - dateOfBirth.Year;
            // Year difference minus one if this year's birthday has not yet come: someone born
            // 2000-06-15 is 24 by year on 2024-03-01, but 2024-06-15 is still ahead, so the result
            // is 23. For a 29 February birth, AddYears gives 28 February in non-leap years.
            if (DateTime.Now.Date < dateOfBirth.Date.AddYears(age))
                age = age - 1;
            return age;
        }
    }
}
