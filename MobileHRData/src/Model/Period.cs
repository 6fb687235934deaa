/*
 * Optional start and end times; either may be missing for open ranges.
 */
using Newtonsoft.Json;
using System;

namespace MobileHR.Data.Model
{
    public class Period
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
    }
}
