/*
 * A name and donation status, both held as strings.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class OrganDonorObservation
    {
        public string Name { get; set; }
        public string IsDonating { get; set; }
    }
}
