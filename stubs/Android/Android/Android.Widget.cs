// Stands in for Android.Widget.Toast (Mono.Android): a toast is written to the phone's log.
using Android.Content;
using AndroidHost;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            PhoneLog.Write("toast: " + text);
        }
    }
}
