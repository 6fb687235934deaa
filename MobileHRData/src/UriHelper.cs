/*
 * Builds a query string from parameters with non-empty values, escaping values but not keys: with
 * q="x y" and p="" the URL "a" becomes "a?q=x%20y".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileHR.Data
{
    public static class UriHelper
    {
        public static string JoinParameters(string url, params KeyValuePair<string, string>[] parameters)
        {
            var nonEmptyParameters = parameters.Where(p => !String.IsNullOrEmpty(p.Value));
            if (nonEmptyParameters.Count() == 0)
            {
                return url;
            }

            return url + "?" + String.Join("&", nonEmptyParameters.Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value)}"));
        }
    }
}
