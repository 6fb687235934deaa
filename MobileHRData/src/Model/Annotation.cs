/*
 * Holds a note's text with an optional author and time.
 */
using System;

namespace MobileHR.Data.Model
{
    public class Annotation
    {
        public Author Author { get; set; }
        public DateTime? Time { get; set; }
        public string Text { get; set; }
    }
}
