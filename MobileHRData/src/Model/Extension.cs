/*
 * Reads an extension's URL and collects every other JSON property into extensionData. After
 * deserialization, the first collected property becomes a typed Value and the collection is
 * emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MobileHR.Data.Model
{
    public class Extension
    {
        public string Url { get; set; }
        public Object Value { get; set; }

        [JsonExtensionData]
        private IDictionary<string, JToken> extensionData = new Dictionary<string, JToken>();

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (extensionData.Count == 0) { return; }
            // Only one entry is used; any further keys are discarded by the Clear below.
            var kvp = extensionData.FirstOrDefault();

            switch (kvp.Key)
            {
                case "valueInteger":
                case "valueUnsignedInt":
                case "valuePositiveInt":
                    // Integer variants become int; for example, valueInteger 3 gives an int Value
                    // rather than the long that a plain object conversion would give.
                    Value = kvp.Value.ToObject<int>();
                    break;
                case "valueDecimal":
                    Value = kvp.Value.ToObject<decimal>();
                    break;
                case "valueDateTime":
                    Value = kvp.Value.ToObject<DateTime>();
                    break;
                case "valueCodeableConcept":
                    Value = kvp.Value.ToObject<CodeableConcept>();
                    break;
                default:
                    Value = kvp.Value.ToObject<Object>();
                    break;
            }

            // Cleared so the raw keys are not written again beside Value when the object is
            // serialized.
            extensionData.Clear();
        }
    }
}
