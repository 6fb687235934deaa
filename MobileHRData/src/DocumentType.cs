/*
 * A plain data holder for a document type's code, code system and description.
 */
namespace MobileHR.Data
{
    public class DocumentType
    {
        public string Code { get; set; }

        public string CodeSystem { get; set; }

        public string Description { get; set; }

        public DocumentType()
        {
        }
    }
}
