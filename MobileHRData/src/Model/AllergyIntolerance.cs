/*
 * Describes one allergy or intolerance record for a patient, with its status, kind, category and
 * criticality held as nullable nested enums, and its reactions and notes held as lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MobileHR.Data.Model
{

    public class AllergyIntolerance : DomainResource
    {
        public List<Identifier> Identifier { get; set; }
        public AllergyIntoleranceStatus? Status { get; set; }
        public AllergyIntoleranceType? Type { get; set; }
        public AllergyIntoleranceCategory? Category { get; set; }
        public AllergyIntoleranceCriticality? Criticality { get; set; }
        public CodeableConcept Substance { get; set; }

        public Reference Patient { get; set; }
        /// <summary>
        /// RecordedDate and Onset are kept as raw text and never parsed here, unlike
        /// LastOccurrence, which is a nullable DateTime.
        /// </summary>
        public string RecordedDate { get; set; }
        public Reference Recorder { get; set; }
        public Reference Reporter { get; set; }
        public string Onset { get; set; }
        public DateTime? LastOccurrence { get; set; }
        public List<Annotation> Note { get; set; }
        public List<Reaction> Reaction { get; set; }

        /// <summary>
        /// Properties of this enum are nullable, so an absent status stays null instead of
        /// defaulting to Active, the member with value 0.
        /// </summary>
        public enum AllergyIntoleranceStatus
        {
            Active,
            Unconfirmed,
            Confirmed,
            Inactive,
            Resolved,
            Refuted,
            /// <summary>
            /// The hyphenated wire value is mapped through the attribute.
            /// </summary>
            [EnumMember(Value = "entered-in-error")]
            EnteredInError,
        }

        public enum AllergyIntoleranceType
        {
            Allergy,
            Intolerance,
        }

        public enum AllergyIntoleranceCategory
        {
            Food,
            Medication,
            Environment,
            Other,
        }

        public enum AllergyIntoleranceCriticality
        {
            Low,
            High,
            /// <summary>
            /// EnumMember names are honoured by serializers that read them, such as Json.NET's
            /// StringEnumConverter; members without the attribute are matched by their own names.
            /// </summary>
            [EnumMember(Value = "unable-to-assess")]
            UnableToAssess,
        }
    }
}
