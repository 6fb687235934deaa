/*
 * One bundle entry, whose resource is read through ResourceConverter.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class Entry
    {
        
        public string FullUrl { get; set; }

        [JsonConverter(typeof(ResourceConverter))]
        public Resource Resource { get; set; }
    }
}
