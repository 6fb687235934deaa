/*
 * A communication language with a nullable preferred flag.
 */
using Newtonsoft.Json;
namespace MobileHR.Data.Model
{
    public class Communication : BackboneElement
    {
        public CodeableConcept Language { get; set; }
        public bool? Preferred { get; set; }
    }
}
