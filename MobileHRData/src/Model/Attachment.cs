/*
 * Carries attachment metadata and content as plain values; Size and Creation are nullable, so an
 * absent value stays distinct from zero.
 */
using System;

namespace MobileHR.Data.Model
{
    public class Attachment : Element
    {
        public string ContentType { get; set; }
        public string Language { get; set; }
        public string Data { get; set; }
        public string Url { get; set; }
        public int? Size { get; set; }
        public string Hash { get; set; }
        public string Title { get; set; }
        public DateTime? Creation { get; set; }
    }
}
