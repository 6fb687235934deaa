
/*
 * Adds only a form concept on top of the backbone element base.
 */
namespace MobileHR.Data.Model
{
    public class Product : BackboneElement
    {
        public CodeableConcept Form { get; set; }
    }
}
