/*
 * Domain enumerations for demographics, addresses, identifiers, names, contacts, document links
 * and statuses, with issue severity and app theme in the root namespace. Each enum starts at zero,
 * so an unset field holds its first member, for example Male or Home.
 */
using System.Runtime.Serialization;

namespace MobileHR.Data.Model
{
    public enum AdministrativeGender
    {
        Male = 0,
        Female,
        Other,
        Unknown
    }

    public enum AddressUse
    {
        Home = 0, Work, Temp, Old
    }

    public enum AddressType
    {
        Postal = 0, Physical, Both
    }

    public enum DocumentReferenceStatus
    {
        Replaces = 0,
        Transforms,
        Signs,
        Appends
    }

    public enum IdentifierUse
    {
        Usual = 0, Official, Temp, Secondary
    }

    public enum MedicationStatementStatus
    {
        Active = 0,
        Completed,
        /// <summary>
        /// Serialisers that honour EnumMember write and read this member as "entered-in-error"
        /// instead of its C# name.
        /// </summary>
        [EnumMember(Value = "entered-in-error")]
        EnteredInError,
        Intended
    }

    public enum NameUse
    {
        Usual = 0, Official, Temp, Nickname, Anonymous, Old, Maiden
    }

    public enum Status
    {
        generated = 0, extensions, additional, empty
    }

    public enum ContactPointSystem
    {
        Phone = 0, Fax, Email, Pager, Other
    }

    public enum UseCode
    {
        Home = 0, Work, Temp, Old, Mobile
    }

    public enum LinkType
    {
        Replace = 0, Refer, SeeAlso
    }
}

namespace MobileHR.Data
{
    /// <summary>
    /// The values are set explicitly, so stored or transmitted numbers keep their meaning even if
    /// members are reordered.
    /// </summary>
    public enum IssueSeverity
    {
        Fatal = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
        LoginIssue = 4,
        Sick = 5
    }

    public enum Theme
    {
        Light,
        Dark
    }
}
