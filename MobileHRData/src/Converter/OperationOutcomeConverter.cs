/*
 * Turns an OperationOutcome issue's Details concept into a message, with fallbacks for missing
 * text and for "no matching" results.
 */
using System;
using MobileHR.Data.Model;

namespace MobileHR.Data.Converter
{
    public static class OperationOutcomeConverter
    {
        public static string IssueDescription(this OperationOutcome.Issue issue)
        {
            // Details must be non-null, because CodeableConceptDisplayName reads it without a
            // check.
            var desc = issue.Details.CodeableConceptDisplayName() ?? "An unknown error occured";
            // Any text beginning "No matching" is collapsed into one generic message. The check
            // uses the current culture.
            if (desc.StartsWith("No matching", StringComparison.CurrentCulture))
            {
                return "No items found";
            }
            return desc;
        }
    }
}
