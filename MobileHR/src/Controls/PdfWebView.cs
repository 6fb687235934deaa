/*
 * Subclasses the Xamarin.Forms WebView without adding any members or behavior.
 */
using Xamarin.Forms;

namespace MobileHR.Controls
{
    public class PdfWebView : WebView
    {
        public PdfWebView()
        {
        }
    }
}
