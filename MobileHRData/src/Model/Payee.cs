/*
 * Payee details: a type coding and the party by identifier and by reference.
 */
using System;

namespace MobileHR.Data.Model
{
    public class Payee : BackboneElement
    {
        public Coding Type { get; set; }
        public Identifier PartyIdentifier { get; set; }
        public ResourceReference PartyReference { get; set; }
    }
}
