namespace MobileHR
{
    /// <summary>
    /// How the items on an ItemListScreen were chosen; it picks the screen's explanation text.
    /// </summary>
    public enum ItemListEnum
    {
        Category,
        Organisation,
        Year,
        Other,
        // The category pages of the record (documents, allergies, medications, immunisations)
        // are opened as Category, and their explanations are kept under this name.
        HealthRecords = Category
    }
}
