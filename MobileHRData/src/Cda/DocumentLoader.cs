/*
 * Opens zipped CDA packages without checking their signatures and renders the root document to
 * HTML through the platform's IXmlToHtml service, using one of two stylesheets.
 */
using System;
using MobileHR.Data.Model;
using Nehta.VendorLibrary.CDAPackage;
using Xamarin.Forms;

namespace MobileHR.Data.Cda
{
    public static class DocumentLoader
    {
        /// <summary>
        /// Accepts only a Binary whose ContentType is exactly "application/zip". Its Content is
        /// Base64 text that is decoded before extraction, and any other type throws.
        /// </summary>
        public static CDAPackage LoadPackage(Binary document)
        {
            if (document.ContentType == "application/zip")
            {
                return CDAPackageUtility.ExtractAndIgnoreSignatureVerification(Convert.FromBase64String(document.Content));
            }
            else
            {
                throw new Exception("CDA documents must be in 'application/zip' format to load");
            }
        }
        /// <summary>
        /// Takes zip bytes that are already decoded, so there is no content-type check and no
        /// Base64 step.
        /// </summary>
        public static CDAPackage LoadPackage(byte[] document)
        {
            return CDAPackageUtility.ExtractAndIgnoreSignatureVerification(document);
        }
        /// <summary>
        /// Converts the bytes of the package's root document with the default stylesheet resource.
        /// </summary>
        public static string ExtractDocumentRoot(CDAPackage package)
        {
            var file = package.CDADocumentRoot;
            var xmltoHtml = DependencyService.Get<IXmlToHtml>();

            return xmltoHtml.ConvertToHtml(file.FileContent, Resources.NEHTA_Generic_CDA_Stylesheet_1_5_0);
        }
        /// <summary>
        /// Does the same conversion, but passes the stylesheet from ResourcesBlack.
        /// </summary>
        public static string ExtractDocumentRootBlack(CDAPackage package)
        {
            var file = package.CDADocumentRoot;
            var xmltoHtml = DependencyService.Get<IXmlToHtml>();

            return xmltoHtml.ConvertToHtml(file.FileContent, ResourcesBlack.NEHTA_Generic_CDA_Stylesheet_1_5_0_Black);
        }
    }
}
