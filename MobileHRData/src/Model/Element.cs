/*
 * Base for data types, with an optional id and extension list.
 */
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Element
    {
        public string Id { get; set; }
        public List<Extension> Extension { get; set; }
    }
}
