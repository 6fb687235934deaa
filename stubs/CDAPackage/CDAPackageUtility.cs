// Working replacement for the NEHTA CDA package library (not served by any registry): the members
// that DocumentLoader and ShowDocumentScreen call. A CDA package is a zip; its root document is the
// CDA XML (CDA_ROOT.XML in the package layout, else the first .xml that is not a signature) and
// every other file is an attachment. Signatures are not verified, as the caller's name says.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Nehta.VendorLibrary.CDAPackage
{
    public class CDAPackageFile
    {
        public string FileName { get; set; }
        public byte[] FileContent { get; set; }
    }

    public class CDAPackage
    {
        public CDAPackageFile CDADocumentRoot { get; set; }
        public List<CDAPackageFile> CDADocumentAttachments { get; set; } = new List<CDAPackageFile>();
    }

    public static class CDAPackageUtility
    {
        public static CDAPackage ExtractAndIgnoreSignatureVerification(byte[] package)
        {
            var files = new List<CDAPackageFile>();
            using (var zip = new ZipArchive(new MemoryStream(package), ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    var content = new MemoryStream();
                    using (var stream = entry.Open())
                    {
                        stream.CopyTo(content);
                    }
                    files.Add(new CDAPackageFile { FileName = entry.Name, FileContent = content.ToArray() });
                }
            }
            var xml = files.Where(f => f.FileName.EndsWith(".xml", System.StringComparison.OrdinalIgnoreCase)
                                       && !f.FileName.ToUpperInvariant().Contains("SIGN")).ToList();
            var root = xml.FirstOrDefault(f => f.FileName.ToUpperInvariant() == "CDA_ROOT.XML") ?? xml.FirstOrDefault();
            if (root == null)
            {
                throw new InvalidDataException("The package holds no CDA document");
            }
            files.Remove(root);
            return new CDAPackage { CDADocumentRoot = root, CDADocumentAttachments = files.Where(f => !xml.Contains(f)).ToList() };
        }
    }
}
