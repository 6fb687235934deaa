/*
 * Turns a Patient record into the strings shown on a patient details screen. Each property reads
 * SourcePatient when it is accessed. Name, address, marital status, contacts and Indigenous status
 * are handed to converter classes, and missing values become "Unknown". The three birth-date
 * properties parse BirthDate with DateTime.TryParse, so the current culture decides which formats
 * are accepted, and they share CalculateAge for the age in whole years.
 */
using System;
using System.Linq;
using MobileHR.Data.Model;

namespace MobileHR.Model
{
    public class PatientDetailsModel
    {
        public string Name => Data.Converter.HumanNameConverter.PrimaryName(SourcePatient.Name);

        public string DateOfBirth
        {
            get
            {
                // An unparseable or missing BirthDate gives "Unknown". Otherwise the result is the
                // long day-month-year form followed by the age, as in "(44y)".
                if (DateTime.TryParse(SourcePatient.BirthDate, out var vDOB))
                    return $"{vDOB:dd MMMM yyyy} ({CalculateAge(vDOB)}y)";
                return "Unknown";
            }
        }

        public string DateOfBirthAlt
        {
            get
            {
                if (DateTime.TryParse(SourcePatient.BirthDate, out var vDOB))
                    return $"{vDOB:dd/MM/yyyy} ({CalculateAge(vDOB)}y)";
                return "Unknown";
            }
        }

        public string Age
        {
            get
            {
                if (DateTime.TryParse(SourcePatient.BirthDate, out var vDOB))
                    return $"({CalculateAge(vDOB)} years old)";
                return "Unknown";
            }
        }
        
        public string Identifier => SourcePatient.Id;
        /// <summary>
        /// Inserts a space after every four characters, e.g. "8003608166690503" becomes "8003 6081
        /// 6669 0503 ". No identifier, or one without a value, gives "Unknown".
        /// </summary>
        public string IdentifierFormatted => SourcePatient.Identifier?.FirstOrDefault()?.Value is string value ? System.Text.RegularExpressions.Regex.Replace(value, ".{4}", "$0 ") : "Unknown";

        public string Gender => SourcePatient.Gender?.ToString();
        public string Address => (SourcePatient.Address == null ? null : Data.Converter.AddressConverter.PrimaryAddress(SourcePatient.Address)) ?? "Unknown";

        public string Married => (SourcePatient.MaritableStatus == null ? null : Data.Converter.ExtensionConverter.CodeableConceptDisplayName(SourcePatient.MaritableStatus)) ?? "Unknown";
        /// <summary>
        /// A null Contact list gives "Unknown". Otherwise each entry the converter returns is
        /// joined with ", ".
        /// </summary>
        public string Contact => SourcePatient.Contact != null ? string.Join(", ", Data.Converter.ContactConverter.GetContacts(SourcePatient.Contact) )  : "Unknown";


        public string IndigenousStatus => (SourcePatient == null ? null : Data.Converter.PatientDetailsConverter.IndigenousStatus(SourcePatient)) ?? "Unknown";
        /// <summary>
        /// True only when the converter returned a non-empty value other than the "Unknown"
        /// fallback. Each read may evaluate IndigenousStatus twice.
        /// </summary>
        public bool HasIndigenousStatus => !String.IsNullOrEmpty(IndigenousStatus) && IndigenousStatus != "Unknown";

        public bool IsDeceased { 
            get
            {
                // A missing DeceasedBoolean means not recorded, and it is treated the same as
                // false.
                if (SourcePatient?.DeceasedBoolean != null)
                {
                    return (SourcePatient?.DeceasedBoolean == true);
                }
                return false;
            }
             }

        public Patient SourcePatient { get; set; }

        public PatientDetailsModel(Patient patient)
        {
            SourcePatient = patient;
        }

        /// <summary>
        /// Counts completed years at the current local date. Example: someone born on 15 June,
        /// checked on 1 March thirty calendar years later, first gets 30. That year's birthday is
        /// still ahead, so the result is 29. On the birthday itself the comparison fails, so the
        /// result stays 30. AddYears moves 29 February to 28 February in non-leap years, so a
        /// person born on 29 February gains a year on 28 February.
        /// </summary>
        static int CalculateAge(DateTime dateOfBirth)
        {
            int age = 0;
            age = DateTime.Now.Year - dateOfBirth.Year;
            if (DateTime.Now.Date < dateOfBirth.Date.AddYears(age))
                age = age - 1;
            return age;
        }
    }
}
