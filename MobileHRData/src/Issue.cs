/*
 * Represents one problem reported by a service as a severity plus a description, with an optional
 * diagnostic. An issue is built directly, from an operation-outcome issue, or from a generic error
 * JSON string. Two issues are treated as equal by severity and description alone.
 */
using System;
using MobileHR.Data.Model;
using Newtonsoft.Json;

namespace MobileHR.Data
{
    public class Issue
    {
        public IssueSeverity Severity { get; set; }
        public string Description { get; set; }
        public string Diagnostic { get; set; }

        public Issue(IssueSeverity severity, string description)
        {
            this.Severity = severity;
            this.Description = description;
        }

        public Issue(MobileHR.Data.Model.OperationOutcome.Issue operationOutcomeIssue)
        {
            this.Severity = operationOutcomeIssue.Severity;
            this.Description = Converter.OperationOutcomeConverter.IssueDescription(operationOutcomeIssue);
            this.Diagnostic = operationOutcomeIssue.Diagnostics;
        }

        public override bool Equals(object obj)
        {
            // The exact type check means an instance of a subclass never equals an Issue.
            if (obj == null || obj.GetType() != typeof(Issue))
            {
                return false;
            }

            var toIssue = (Issue)obj;
            // Diagnostic is not compared, so two issues that differ only in diagnostic text count
            // as equal.
            return String.Equals(Description, toIssue.Description, StringComparison.CurrentCultureIgnoreCase)
                && Severity == toIssue.Severity;
        }

        public override int GetHashCode() 
        {
            return Severity.GetHashCode() ^ Description.GetHashCode();
        }

        /// <summary>
        /// Returns null when the JSON cannot be parsed, when parsing throws for any reason, or when
        /// the parsed error field is null. Otherwise the issue takes error severity and the error
        /// description.
        /// </summary>
        public static Issue ParseGenericIssue(string errorMessageString)
        {
            try
            {
                var genericError = JsonConvert.DeserializeObject<GenericError>(errorMessageString);

                if (genericError.Error == null)
                {
                    return null;
                }

                return new Issue(IssueSeverity.Error, genericError.ErrorDescription);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
