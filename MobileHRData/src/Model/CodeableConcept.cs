/*
 * Holds a concept as a list of codings plus optional text.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class CodeableConcept : Element
    {
        public List<Coding> Coding { get; set; }
        public string Text { get; set; }
    }
}
