/*
 * Holds a CDA document's raw bytes together with its list of attachments.
 */
using System.Collections.Generic;
using MobileHR.Data.Model;

namespace MobileHR.Data.Cda
{
    public class CdaDocument
    {
        public List<Attachment> Attachments { get; set; }

        public byte[] Content { get; set; }
    }
}
