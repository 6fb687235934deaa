/*
 * A medication held as a product and a coded concept.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class Medication : DomainResource
    {
        public Product Product { get; set; }
        public CodeableConcept Code { get; set; }
    }
}
