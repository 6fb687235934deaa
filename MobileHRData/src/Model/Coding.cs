/*
 * One code from a code system with version and display text; UserSelected reads false when absent.
 */
using System;

namespace MobileHR.Data.Model
{
    public class Coding
    {
        public string System { get; set; }
        public string Version { get; set; }
        public string Code { get; set; }
        public string Display { get; set; }
        public bool UserSelected { get; set; }
    }
}
