/*
 * A dosage instruction as free text plus a coded route.
 */
namespace MobileHR.Data.Model
{
    public class DosageInstruction : BackboneElement
    {
        public string Text { get; set; }
        public CodeableConcept Route { get; set; }
    }
}
