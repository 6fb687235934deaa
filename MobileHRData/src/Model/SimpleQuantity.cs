/*
 * A quantity: optional decimal value with comparator, unit, system and code strings.
 */
namespace MobileHR.Data.Model
{
    public class SimpleQuantity : Element
    {
        public decimal? Value { get; set; }
        public string Comparator { get; set; }
        public string Unit { get; set; }
        public string System { get; set; }
        public string Code { get; set; }
    }
}
