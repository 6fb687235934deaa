/*
 * One condition entry with an enabled flag, condition name, none message and vaccine names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MobileHR.Data.Model
{
    public class ImmunisationCondition
    {
        public bool Enabled { get; set; }
        public string Condition { get; set; }
        public string NoneMessage { get; set; }
        public List<string> VaccineNames { get; set; }
    }
}
