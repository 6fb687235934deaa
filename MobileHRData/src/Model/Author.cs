/*
 * Holds an author as a reference, as plain text, or both.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class Author
    {
        public Reference AuthorReference { get; set; }
        public string AuthorString { get; set; }
    }
}
