/*
 * Turns address records into display text. FullAddress returns the free-text Text when present;
 * otherwise it builds a multi-line string from the street lines, a city/state/postcode line and
 * the country. PrimaryAddress picks the first Home address, or else the first address, and formats
 * it.
 */
using MobileHR.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileHR.Data.Converter {
    public static class AddressConverter {
        public static string FullAddress(this Model.Address address) {
            if (!String.IsNullOrEmpty(address.Text)) {
                return address.Text;
            } else {
                var strings = new List<string>();

                if (address.Line != null) {
                    strings.AddRange(address.Line);
                }

                // The city, state and postcode line is always added, even when all three are null;
                // each null becomes empty text, leaving only the separating spaces.
                strings.Add($"{address.City} {address.State} {address.PostalCode}");
                if (!String.IsNullOrEmpty(address.Country)) {
                    strings.Add(address.Country);
                }
                return String.Join("\n", strings);
            }
        }

        public static string PrimaryAddress(this List<Model.Address> addressList) {
            // With no Home address the first address is used; an empty list gives null.
            var contactAddress = addressList.FirstOrDefault(n => n.Use == AddressUse.Home);

            return contactAddress == null
                        ? addressList.FirstOrDefault()?.FullAddress()
                        : contactAddress?.FullAddress();
        }
    }
}
