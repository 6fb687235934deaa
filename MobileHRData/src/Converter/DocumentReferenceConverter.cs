/*
 * Derives display strings and groupings for document references. Author and organisation names
 * come from resources contained in the document, and a first author whose reference string starts
 * with "Patient" short-circuits both to self-authored labels. DocumentsByClass and
 * DocumentsByOrganization group lists by those labels, with fallback keys so every document lands
 * in some group. The Coding comparer matches codings by Code alone.
 */
using MobileHR.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileHR.Data.Converter {
    public static class DocumentReferenceConverter {
        public static string AuthorName(this DocumentReference documentReference) {
            // Returning "Self" here happens before OrganizationName runs, so its "Personally
            // entered information" label never reaches the author name.
            if (documentReference.Author?.FirstOrDefault()?.ReferenceString?.StartsWith("Patient") == true) {
                return "Self";
            }

            string practitioner = documentReference.GetContainedResource<Practitioner>()?.Name?.PrimaryName();
            string organization = documentReference.OrganizationName();

            // Both found gives "P [O]" for practitioner P and organisation O; if only one is found
            // it stands alone, and neither gives the fixed fallback.
            if (practitioner != null && organization != null) {
                return $"{practitioner} [{organization}]";
            } else if (practitioner != null) {
                return practitioner;
            } else if (organization != null) {
                return organization;
            }

            return "Unknown author";
        }

        public static string OrganizationName(this DocumentReference documentReference) {
            // When the patient authors their own documents, there's no organisation specified for them.
            if (documentReference.Author?.FirstOrDefault()?.ReferenceString?.StartsWith("Patient") == true) {
                return "Personally entered information";
            }

            return documentReference.GetContainedResource<Organization>()?.Name;
        }

        public static string GetDescription(this DocumentReference documentReference) {
            if (documentReference.Description != null) {
                return documentReference.Description;
            }

            // Without a description, falls back to the display name of the document's type
            // concept.
            return documentReference.Type.CodeableConceptDisplayName();
        }

        public static IEnumerable<string> GetAttachmentUrlList(this DocumentReference documentReference) {
            // One URL per content entry, in content order.
            return documentReference.Content.Select(content => content.Attachment.Url);
        }

        public static IEnumerable<IGrouping<string, DocumentReference>> DocumentsByClass(this List<DocumentReference> documentList) {
            // Keys on the first coding's display; documents with no class share the "Unknown type"
            // group.
            return documentList.GroupBy(document => document.Class?.Coding.FirstOrDefault()?.Display ?? "Unknown type");
        }

        public static IEnumerable<IGrouping<string, DocumentReference>> DocumentsByOrganization(this List<DocumentReference> documentList) {
            return documentList.GroupBy(
                document => {
                    // Self-authored documents group under "Personally entered information"; those
                    // with no contained organisation fall into "Unknown organisation".
                    return document.OrganizationName() ?? "Unknown organisation";
                });
        }


    }
    class DocumentClassComparer : IEqualityComparer<Coding>
    {
        /// <summary>
        /// Two nulls are equal and one null is not; otherwise only the Code strings are compared,
        /// case-sensitively, and GetHashCode hashes the same Code so equal codings hash alike.
        /// </summary>
        public bool Equals(Coding x, Coding y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            return x.Code == y.Code;
        }

        public int GetHashCode(Coding obj) => obj.Code.GetHashCode();
    }
}
