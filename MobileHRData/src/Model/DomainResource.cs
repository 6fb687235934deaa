/*
 * Base for clinical resources, adding narrative text, contained resources and extension lists to
 * Resource.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class DomainResource : Resource
    {
        public Narrative Text { get; set; }

        /// <summary>
        /// Each contained item is read and written through ResourceConverter rather than default
        /// handling.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(ResourceConverter))]
        public List<Resource> Contained { get; set; }

        public List<Extension> Extension { get; set; }

        public List<Extension> ModifierExtension { get; set; }
    }
}
