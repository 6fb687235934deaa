/*
 * Reads a bundle's resources by runtime type and wraps every issue of every OperationOutcome in an
 * Issue; OfType also skips null resources.
 */
using MobileHR.Data.Model;
using System.Collections.Generic;
using System.Linq;

namespace MobileHR.Data.Converter {
    public static class BundleConverter {
        public static IEnumerable<T> EntriesOfType<T>(this Bundle bundle) =>
         bundle.Entry.Select(entry => entry.Resource).OfType<T>();
        public static IEnumerable<Issue> Issues(this Bundle bundle) =>
      bundle.EntriesOfType<OperationOutcome>()
        .SelectMany(
            message => message.Issues.Select(
                issue => new Issue(issue)));
    }
}
