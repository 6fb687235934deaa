/*
 * Base type holding just an Id, and a string-based reference with display text.
 */
namespace MobileHR.Data.Model
{
    public class Resource
    {
        public string Id { get; set; }
    }

    public class ResourceReference : Element
    {
        public string Reference { get; set; }
        public string Display { get; set; }
    }
}
