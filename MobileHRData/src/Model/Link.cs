/*
 * A typed link to another resource through a ResourceReference.
 */
using System;
namespace MobileHR.Data.Model
{
    public class Link : BackboneElement
    {
        public ResourceReference Other { get; set; }
        public LinkType Type { get; set; }
    }
}
