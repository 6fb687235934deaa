/*
 * An outcome carrying a list of issues, each with a severity, code, details, diagnostics,
 * locations and expressions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MobileHR.Data.Model
{
    public class OperationOutcome : DomainResource
    {
        /// <summary>
        /// Bound to the singular JSON name issue, while the property name is plural.
        /// </summary>
        [JsonProperty("issue")]
        public List<Issue> Issues { get; set; }

        public class Issue
        {
            public IssueSeverity Severity { get; set; }
            public string Code { get; set; }
            public CodeableConcept Details { get; set; }
            public string Diagnostics { get; set; }
            public List<string> Location { get; set; }
            public List<string> Expression { get; set; }
        }
    }
}
