/*
 * Shapes claim-benefit records for display. Service dates come from an item's single date or its
 * period, items are paired with their parent record so each row keeps its source, and practitioner
 * details are read from resources contained in the record. Missing data turns into fixed fallback
 * text such as "Not supplied" or "Unavailable".
 */
using MobileHR.Data.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

namespace MobileHR.Data.Converter {
    /// <summary>
    /// Lets a flattened list of items from several records still reach each item's own record, for
    /// example to look up its practitioner.
    /// </summary>
    public struct ExplanationOfBenefitItemWithSource {
        public ExplanationOfBenefitItem Item { get; set; }
        public ExplanationOfBenefit Source { get; set; }
    }

    public static class ExplanationOfBenefitConverter {
        /// <summary>
        /// Uses the service date, then the period end. When both are missing the result is null.
        /// </summary>
        public static DateTime? ServiceDate(this ExplanationOfBenefitItem value)
           => value?.ServicedDate ?? value?.ServicedPeriod?.End;


        /// <summary>
        /// A single service date wins over a period; a full period shows "dd/MM/yyyy - dd/MM/yyyy",
        /// a start-only period ends with " - ", an end-only one begins with " - ", and no dates at
        /// all gives null.
        /// </summary>
        public static string ServiceDateRange(this ExplanationOfBenefitItem value) {
            if (value?.ServicedDate != null) {
                return value?.ServicedDate?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            } else if (value.ServicedPeriod is Period period) {
                if (period.Start.HasValue && period.End.HasValue) {
                    return $"{value?.ServicedPeriod?.Start?.ToString("dd/MM/yyyy")} - {value?.ServicedPeriod?.End?.ToString("dd/MM/yyyy")}";
                }

                if (period.Start.HasValue) {
                    return $"{value.ServicedPeriod.Start?.ToString("dd/MM/yyyy")} - ";
                }

                if (period.End.HasValue) {
                    return $" - {value.ServicedPeriod.End?.ToString("dd/MM/yyyy")}";
                }
            }

            return null;
        }

        /// <summary>
        /// One pair per item in item order; every pair points at the same source record.
        /// </summary>
        public static List<ExplanationOfBenefitItemWithSource> ItemsWithSource(this ExplanationOfBenefit value) =>
            value.Item.Select(item => new ExplanationOfBenefitItemWithSource {
                Item = item,
                Source = value
            }).ToList();

        public static string PractitionerName(this ExplanationOfBenefit value) {
            // Finds the practitioner through the provider reference, whereas PractitionerGender
            // and PractitionerRole call GetContainedResource without a reference.
            Practitioner practitioner = value.GetContainedResource<Practitioner>(value.ProviderReference);
            return practitioner?.Name?.PrimaryName() ?? "Not supplied";
        }

        public static string PractitionerGender(this ExplanationOfBenefit value) {
            Practitioner practitioner = value.GetContainedResource<Practitioner>();
            // Gender is non-nullable on Practitioner, so the fallback appears only when no
            // practitioner is found.
            return practitioner?.Gender.ToString() ?? "Unavailable";
        }

        public static string PractitionerRole(this ExplanationOfBenefit value) {
            Practitioner practitioner = value.GetContainedResource<Practitioner>();
            // The role is the display of the first coding on the first identifier's type.
            return practitioner?.Identifier?.FirstOrDefault()?.Type?.Coding?.FirstOrDefault()?.Display ?? "Unavailable";
        }

        public static string ServiceDescription(this ExplanationOfBenefitItem value) {
            // Takes the first service modifier's display; an empty modifier list gives
            // "Unavailable".
            return value.ServiceModifier.FirstOrDefault()?.Display ?? "Unavailable";
        }
        
    }
}
