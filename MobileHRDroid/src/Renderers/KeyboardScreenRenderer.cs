/*
 * Android page renderer for KeyboardScreen that keeps the page view focused so hardware key
 * releases reach it. Digit, numpad digit, Delete and Enter keys are forwarded to the page's
 * OnKeyUp as key names, and other keys go to the base renderer.
 */
using MobileHR.Data;
using Xamarin.Forms;
using Android.Content;
using Android.Runtime;
using Android.Views;

using AView = Android.Views.View;

using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MobileHR.KeyboardScreen), typeof(MobileHR.Droid.Renderers.KeyboardScreenRenderer))]
namespace MobileHR.Droid.Renderers
{
    public class KeyboardScreenRenderer : PageRenderer
    {
        KeyboardScreen _page => Element as KeyboardScreen;

        public KeyboardScreenRenderer(Context context)
            : base(context)
        {
            // A view must be focusable to be given key events. FocusableInTouchMode keeps focus
            // available after touch input.
            Focusable = true;
            FocusableInTouchMode = true;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
            if (Visibility == ViewStates.Visible) RequestFocus();
            // Focus is requested again each time the page appears, because another view may have
            // taken it meanwhile.
            _page.Appearing += (sender, args) =>
            {
                RequestFocus();
            };
        }
        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            bool handled = false;
            if (
                // Capture digits
                (keyCode >= Keycode.Num0 && keyCode <= Keycode.Num9) ||
                // Numpad
                (keyCode >= Keycode.Numpad0 && keyCode <= Keycode.Numpad9) ||
                // Backspace
                (keyCode == Keycode.Del) ||
                // Enter
                (keyCode == Keycode.Enter)
                )
            {
                // Pass along these numbers
                handled = true;
            }
            // For a page named "Login" and the 5 key, this builds "Login : OnKeyUp : Num5".
            string description = $"{_page?.Name ?? string.Empty} : {nameof(OnKeyUp)} : {keyCode}";
            if (handled)
            {
                // The page receives enum names such as "Num7", "Numpad7", "Del" or "Enter", not
                // the typed characters.
                _page?.OnKeyUp(keyCode.ToString(), description);
            }
            
            // Forwarded keys are reported as handled without calling the base. All other keys fall
            // through to normal handling.
            return handled || base.OnKeyUp(keyCode, e);
        }
    }
}
