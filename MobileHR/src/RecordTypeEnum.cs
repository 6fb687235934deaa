namespace MobileHR
{
    /// <summary>
    /// Whose record is shown, for the wording of explanation texts: the user's own, or another
    /// person's by gender.
    /// </summary>
    public enum RecordTypeEnum
    {
        Self,
        Male,
        Female,
        Other
    }
}
