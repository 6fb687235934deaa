/*
 * Pairs one attachment with the list of codings describing its format.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Content : BackboneElement
    {
        public Attachment Attachment { get; set; }
        public List<Coding> Format { get; set; }
    }
}
