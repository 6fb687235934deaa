/*
 * Repeats allowed and quantity; the repeat count is non-nullable, so absence reads as 0.
 */
namespace MobileHR.Data.Model
{
    public class DispenseRequest : BackboneElement
    {
        public int NumberOfRepeatsAllowed { get; set; }
        public SimpleQuantity Quantity { get; set; }
    }
}
