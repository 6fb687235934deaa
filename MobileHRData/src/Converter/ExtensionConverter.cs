/*
 * Reads values out of lists of Extension by finding the first extension whose Url equals a known
 * URL and converting its Value to display text. Most URLs are built from API_RESPONSE_BASE and
 * RESOURCE_PREFIX, which come from MyHealthRecordApi. The indigenous status URL is a fixed
 * absolute address instead. Text readers cast Value with "as string". Concept readers cast it to
 * CodeableConcept and pass it to CodeableConceptDisplayName. A null list or an absent extension
 * gives null.
 */
using MobileHR.Data.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static MobileHR.Data.MyHealthRecordApi;

namespace MobileHR.Data.Converter
{
    public static class ExtensionConverter
    {
        /// <summary>
        /// URLs are compared with an exact, case-sensitive ==, so any difference in case or a
        /// trailing slash means no match.
        /// </summary>
        private static readonly string RELATIONSHIP_TYPE_URL = $"{API_RESPONSE_BASE}/{RESOURCE_PREFIX}/StructureDefinition/relationship-type";
        private static readonly string MEDICATION_BRAND_URL = $"{API_RESPONSE_BASE}/{RESOURCE_PREFIX}/StructureDefinition/medication-brand";
        private static readonly string PRODUCT_TYPE_URL = $"{API_RESPONSE_BASE}/{RESOURCE_PREFIX}/StructureDefinition/medication-form-and-strength";
        private static readonly string MEDICATION_GENERIC_TYPE_URL = $"{API_RESPONSE_BASE}/{RESOURCE_PREFIX}/StructureDefinition/medication-generic-name";
        private static readonly string PRODUCT_STRENGTH_URL = $"{API_RESPONSE_BASE}/{RESOURCE_PREFIX}/StructureDefinition/medication-therapeutic-good-strength";
        private static readonly string PRESCRIPTION_ID_URL = $"{API_RESPONSE_BASE}/{RESOURCE_PREFIX}/StructureDefinition/medicationdispense-unique-prescription-number";
        private static readonly string DISPENSE_SEQNUM_URL = $"{API_RESPONSE_BASE}/{RESOURCE_PREFIX}/StructureDefinition/medicationdispense-sequence-number";
        private static readonly string ALLERGY_DETAILED_TYPE_URL =
            $"{API_RESPONSE_BASE}/{RESOURCE_PREFIX}/StructureDefinition/au-allergyintolerance-detailed-type";
        private static readonly string INDIGENOUS_STATUS_URL = $"http://hl7.org.au/fhir/StructureDefinition/indigenous-status";
        
        public static string RelationshipType(this List<Extension> extensions)
        {
            // Find returns only the first match, so any later extension with the same Url is
            // ignored.
            return (extensions?.Find(e => e.Url == RELATIONSHIP_TYPE_URL)?.Value as CodeableConcept)?.CodeableConceptDisplayName();
        }

        public static string MedicationBrandName(this List<Extension> extensions)
        {
            // If Value holds something other than a string, "as string" gives null instead of
            // throwing.
            return extensions?.Find(e => e.Url == MEDICATION_BRAND_URL)?.Value as string;
        }

        public static string MedicationGenericName(this List<Extension> extensions)
        {
            return extensions?.Find(e => e.Url == MEDICATION_GENERIC_TYPE_URL)?.Value as string;
        }

        public static string MedicationProduct(this List<Extension> extensions)
        {
            return extensions?.Find(e => e.Url == PRODUCT_TYPE_URL)?.Value as string;
        }
        
        public static string PrescriptionId(this List<Extension> extensions)
        {
            return extensions?.Find(e => e.Url == PRESCRIPTION_ID_URL)?.Value as string;
        }

        public static string DispenseSeqNum(this List<Extension> extensions)
        {
            return extensions?.Find(e => e.Url == DISPENSE_SEQNUM_URL)?.Value as string;
        }

        public static string MedicationProductStrength(this List<Extension> extensions)
        {
            return extensions?.Find(e => e.Url == PRODUCT_STRENGTH_URL)?.Value as string;
        }

        public static string AllergyIntoleranceDetailedType(this List<Extension> extensions)
        {
            // Like the other readers, a null list or an absent extension gives null.
            var value = extensions?.Find(e => e.Url == ALLERGY_DETAILED_TYPE_URL)?.Value;
            // Value is turned back into text with ToString and parsed as a JSON Coding, so it must
            // print as a JSON object; text that is not valid JSON makes JsonConvert throw.
            return value == null ? null : JsonConvert.DeserializeObject<Coding>(value.ToString())?.Display;
        }

        public static string IndigenousStatus(this List<Extension> extensions)
        {
            return (extensions?.Find(e => e.Url == INDIGENOUS_STATUS_URL)?.Value as CodeableConcept)?.CodeableConceptDisplayName();
        }

        /// <summary>
        /// The concept itself must not be null, since concept.Text is read without a check. Callers
        /// guard with ?. before calling.
        /// </summary>
        public static string CodeableConceptDisplayName(this CodeableConcept concept)
        {
            if (!string.IsNullOrEmpty(concept.Text))
                return concept.Text;
            
            // Get a (arbitrary) coding
            var coding = concept.Coding?.Find(code => code.UserSelected) ?? concept.Coding?.FirstOrDefault();
            // A concept with no Text and no codings gives null.
            if (coding == null)
                return null;
            // A coding is found but has no Display. For example, Text is empty, coding A has
            // Display "X" and coding B is UserSelected with no Display: B is chosen, so the result
            // is "Unknown", not "X".
            return coding.Display ?? "Unknown";
        }
    }
}
