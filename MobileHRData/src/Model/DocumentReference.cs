/*
 * Describes a document in the record: its identifiers, subject, type and class codes, authors,
 * dates, status, content attachments and context. DocumentType is a read-only shortcut into the
 * class coding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class DocumentReference : DomainResource
    {
        public Identifier MasterIdentifier { get; set; }
        public List<Identifier> Identifer { get; set; }
        public Reference Subject { get; set; }
        public CodeableConcept Type { get; set; }
        public CodeableConcept Class { get; set; }
        public List<Reference> Author { get; set; }
        public Reference Custodian { get; set; }
        public Reference Authenticator { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Indexed { get; set; }
        public string Status { get; set; }
        public CodeableConcept DocStatus { get; set; }
        public List<RelatesTo> RelatesTo { get; set; }
        public string Description { get; set; }
        public List<CodeableConcept> SecurityLabel { get; set; }
        public List<Content> Content { get; set; }
        public Context Context { get; set; }

        /// <summary>
        /// Returns the Display of the first Class coding, or null when Class, its Coding list or
        /// that first entry is missing; an empty Coding list also yields null.
        /// </summary>
        public string DocumentType
        {
            get
            {
                return Class?.Coding?.FirstOrDefault()?.Display;
            }
        }
    }
}
