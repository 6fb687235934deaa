/*
 * Holds a postal address as plain settable values, with street lines in a list and an optional
 * validity period; it adds no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class Address : Element
    {
        public AddressUse? Use { get; set; }
        public AddressType? Type { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Each string is one street line, in order; the list stays null unless it is set or
        /// deserialized.
        /// </summary>
        public List<string> Line { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public Period Period { get; set; }
    }
}
