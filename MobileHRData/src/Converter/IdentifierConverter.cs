/*
 * Finds the value of the first identifier whose System equals the IHI code system.
 */
using System.Collections.Generic;
using System.Linq;
using MobileHR.Data.Model;

namespace MobileHR.Data.Converter
{
    public static class IdentifierConverter
    {
        /// <summary>
        /// Matched with an exact string comparison.
        /// </summary>
        private static string IHI_CODE_SYSTEM = "http://ns.electronichealth.net.au/id/hi/ihi/1.0";
        
        public static string IhiNumber(this IEnumerable<Identifier> identifiers)
        {
            // A null sequence throws, because Where does not accept null; no matching identifier
            // gives null.
            return identifiers.Where(id => id.System == IHI_CODE_SYSTEM).FirstOrDefault()?.Value;
        }
    }
}
