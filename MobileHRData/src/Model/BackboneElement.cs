/*
 * Extends Element with one modifier extension, a single object rather than a list.
 */
namespace MobileHR.Data.Model
{
    public class BackboneElement : Element
    {
        public Extension ModifierExtension { get; set; }
    }
}
