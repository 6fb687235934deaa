/*
 * An error code and description, read from error and error_description.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class GenericError
    {
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
