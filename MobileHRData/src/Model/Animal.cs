/*
 * Groups species, breed and gender status codes for an animal.
 */
namespace MobileHR.Data.Model
{
    public class Animal : BackboneElement
    {
        public CodeableConcept Species { get; set; }
        public CodeableConcept Breed { get; set; }
        public CodeableConcept GenderStatus { get; set; }
    }
}
