/*
 * Link to another resource; ReferenceString maps to the JSON property "reference" under Json.NET.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class Reference : Element
    {
        [JsonProperty("reference")]
        public string ReferenceString { get; set; }
        public string Display { get; set; }
    }
}
