/*
 * Configuration with an enabled flag, a none message and conditions; the conditions list starts
 * empty rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MobileHR.Data.Model
{
    public class ImmunisationConfiguration
    {
        public bool Enabled { get; set; }
        public string NoneMessage { get; set; }
        public List<ImmunisationCondition> Conditions { get; set; } = new List<ImmunisationCondition>();
    }
}
