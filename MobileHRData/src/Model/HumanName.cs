/*
 * A person's name with family, given, prefix and suffix parts as lists; Use is non-nullable, so
 * absence reads as the enum's default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class HumanName : Element
    {
        public NameUse Use { get; set; }
        public string Text { get; set; }
        public List<string> Family { get; set; }
        public List<string> Given { get; set; }
        public List<string> Prefix { get; set; }
        public List<string> Suffix { get; set; }
        public Period Period { get; set; }
    }
}
