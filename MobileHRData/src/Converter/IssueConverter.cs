/*
 * Swaps known hard-to-read issue descriptions for friendlier text by testing each regex pattern in
 * list order; when nothing matches, the original description is returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MobileHR.Data.Converter
{
    public static class IssueConverter
    {
        private class Pattern
        {
            public Regex regex;
            public string friendlierDescription;
        }
        
        // Convert convoluted error messages into more friendly descriptions, based off regex patterns
        private static List<Pattern> patterns = new List<Pattern>
        {
            new Pattern
            {
                // The regex is unanchored, so it can match anywhere in the description, and it
                // accepts both "s" and "z" spellings.
                regex =  new Regex("The provided authori[sz]ation grant.*is invalid"),
                friendlierDescription = "The system requires you to update your myGov login."
            }
        };
        
        public static string FriendlyDescription(this Issue issue)
        {
            // The first matching pattern wins. A null Description makes Regex.IsMatch throw.
            return patterns.Where(pattern => pattern.regex.IsMatch(issue.Description)).Select(pattern => pattern.friendlierDescription).FirstOrDefault() ?? issue.Description;
        }
    }
}
