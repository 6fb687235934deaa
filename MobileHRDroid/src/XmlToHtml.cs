/*
 * Android IXmlToHtml for the DependencyService: compiles the given XSLT text, runs it over the XML
 * bytes and returns the whole output as one string.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using MobileHR.Data;

[assembly: Xamarin.Forms.Dependency(typeof(MobileHR.Droid.XmlToHtml))]
namespace MobileHR.Droid
{
    /// <summary>
    /// Renders a CDA document as HTML with the stylesheet's text.
    /// </summary>
    public class XmlToHtml : IXmlToHtml
    {
        public string ConvertToHtml(byte[] content, string styleSheet)
        {
            // The stylesheet is compiled anew on every call, and nothing is cached between
            // conversions.
            var transform = new XslCompiledTransform();
            using (var styleReader = XmlReader.Create(new StringReader(styleSheet)))
            {
                transform.Load(styleReader);
            }

            using (var documentReader = XmlReader.Create(new MemoryStream(content)))
            using (var html = new StringWriter())
            {
                // The null argument list passes no parameters to the stylesheet.
                transform.Transform(documentReader, null, html);
                return html.ToString();
            }
        }
    }
}
