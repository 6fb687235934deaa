/*
 * Related-claim entry: claim identifier and reference, a relationship coding and another
 * identifier.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class Related : BackboneElement
    {
        public Identifier ClaimIdentifier { get; set; }
        public ResourceReference ClaimReference { get; set; }
        public Coding Relationship { get; set; }
        public Identifier Reference { get; set; }
    }
}
