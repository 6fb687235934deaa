using System;
using MobileHR.Data.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MobileHR.Data
{
    /// <summary>
    /// Reads a FHIR resource as the model class that its "resourceType" names, e.g. "Bundle" as
    /// Bundle; a type with no model class is read as DomainResource.
    /// </summary>
    public class ResourceConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(Resource);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var json = JObject.Load(reader);
            var type = typeof(Resource).Assembly.GetType(typeof(Resource).Namespace + "." + (string)json["resourceType"]);
            var resource = (Resource)Activator.CreateInstance(type != null && typeof(Resource).IsAssignableFrom(type) ? type : typeof(DomainResource));
            serializer.Populate(json.CreateReader(), resource);
            return resource;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
