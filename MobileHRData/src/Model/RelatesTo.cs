/*
 * Links a document to a target reference with a status code.
 */
namespace MobileHR.Data.Model
{
    public class RelatesTo : BackboneElement
    {
        public DocumentReferenceStatus Code { get; set; }
        public Reference Target { get; set; }
    }
}
