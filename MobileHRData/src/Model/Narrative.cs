/*
 * Narrative text held as a Div string with its status.
 */
namespace MobileHR.Data.Model
{
    public class Narrative : Element
    {
        public Status Status { get; set; }
        public string Div { get; set; }
    }
}
