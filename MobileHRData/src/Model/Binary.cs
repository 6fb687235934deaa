/*
 * A resource holding string content together with its content type.
 */
namespace MobileHR.Data.Model
{
    public class Binary : Resource
    {
        public string ContentType { get; set; }
        public string Content { get; set; }
    }
}
