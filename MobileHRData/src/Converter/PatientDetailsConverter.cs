/*
 * Reads a patient's indigenous status from its extensions, giving null when it is absent.
 */
using System;
using MobileHR.Data.Model;

namespace MobileHR.Data.Converter
{
    public static class PatientDetailsConverter
    {
        public static string IndigenousStatus(this Patient patient)
        {
            return patient?.Extension?.IndigenousStatus();
        }
    }
}
