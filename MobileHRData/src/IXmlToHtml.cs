/*
 * Turns XML bytes into HTML with a stylesheet string. DocumentLoader relies on it for rendering.
 */
namespace MobileHR.Data
{
    public interface IXmlToHtml
    {
        string ConvertToHtml(byte[] content, string styleSheet);
    }
}
