/*
 * Qualification entry: identifiers, a code concept, a period and a reference to the issuer.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Qualification : BackboneElement
    {
        public List<Identifier> Identifier { get; set; }
        public CodeableConcept Code { get; set; }
        public Period Period { get; set; }
        public Reference Issuer { get; set; }
    }
}
