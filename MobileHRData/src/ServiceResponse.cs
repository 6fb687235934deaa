/*
 * Wraps a result of type T with the list of issues that came back with it. A response counts as
 * successful only when it holds data.
 */
using System.Collections.Generic;
using System.Linq;

namespace MobileHR.Data
{
    public class ServiceResponse<T>
    {
        public T Data { get; set; }

        /// <summary>
        /// Constructors that take issues leave Data at its default, so for a reference type
        /// WasSuccess is false.
        /// </summary>
        public bool WasSuccess { get { return Data != null; } }

        public List<Issue> Issues { get; set; }

        public ServiceResponse(T data)
        {
            this.Data = data;
            this.Issues = new List<Issue>();
        }

        public ServiceResponse(List<Issue> issues)
        {
            this.Issues = issues;
        }

        public ServiceResponse(Issue issue)
        {
            this.Issues = new List<Issue>() { issue };
        }

        public ServiceResponse(MobileHR.Data.Model.OperationOutcome operationOutcome)
        {
            // Each outcome issue becomes an Issue. A null outcome or null issue list gives an
            // empty list.
            Issues = operationOutcome?.Issues?.Select(issue => new Issue(issue)).ToList() ?? new List<Issue>();
        }
    }
}
