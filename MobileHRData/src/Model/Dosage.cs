/*
 * Holds a dosage as free text only.
 */
namespace MobileHR.Data.Model
{
    public class Dosage
    {
        public string Text { get; set; }
    }
}
