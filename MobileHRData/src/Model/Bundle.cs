/*
 * Holds a typed collection of entries with a total count, each entry wrapping one resource.
 */
using System;
using System.Collections.Generic;
namespace MobileHR.Data.Model
{
    public class Bundle : Resource
    {
        public string Type { get; set; }
        public int Total { get; set; }
        public List<Entry> Entry { get; set; }
    }
}
