/*
 * Pulls display text out of an allergy record. Manifestations from every reaction are flattened
 * and mapped through CodeableConceptDisplayName, and the detailed type is read from the allergy's
 * extensions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using MobileHR.Data.Model;
namespace MobileHR.Data.Converter {
    public static class AllergyConverter {
        public static IEnumerable<string> ManifestationDescriptions(this MobileHR.Data.Model.AllergyIntolerance allergy) =>
            Manifestations(allergy)?.Select(m => m.CodeableConceptDisplayName()) ?? Enumerable.Empty<string>();

        /// <summary>
        /// A null allergy or null Reaction list gives null, not an empty sequence, which
        /// ManifestationDescriptions turns into an empty one; a reaction with no Manifestation list
        /// adds nothing.
        /// </summary>
        public static IEnumerable<MobileHR.Data.Model.CodeableConcept> Manifestations(this MobileHR.Data.Model.AllergyIntolerance allergy) => allergy?.Reaction?.SelectMany(
            reactions => reactions?.Manifestation ?? Enumerable.Empty<MobileHR.Data.Model.CodeableConcept>());

        public static string AllergyIntoleranceDetailedType(this MobileHR.Data.Model.AllergyIntolerance allergy) =>
            allergy?.Extension?.AllergyIntoleranceDetailedType();
    }
}
