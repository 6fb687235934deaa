/*
 * Holds a system, code and display triple as three strings.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class IndigenousResponseModel
    {
        public string System { get; set; }
        public string Code { get; set; }
        public string Display { get; set; }
    }
}
