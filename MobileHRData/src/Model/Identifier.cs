/*
 * An identifier value within a system, with optional use, type, period and plain-text assigner.
 */
using System;
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class Identifier : Element
    {
        public IdentifierUse? Use { get; set; }
        public CodeableConcept Type { get; set; }
        public string System { get; set; }
        public string Value { get; set; }
        public Period Period { get; set; }
        public string Assigner { get; set; }
    }
}
