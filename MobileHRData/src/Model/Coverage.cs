/*
 * A DomainResource with no members beyond the inherited ones.
 */
using Newtonsoft.Json;

namespace MobileHR.Data.Model
{
    public class Coverage : DomainResource
    {
    }
}
