using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// An image drawn in one colour (TintColor). DownsampleToViewSize asks for the image to be
    /// decoded at the size it is shown.
    /// </summary>
    public class TintedCachedImage : Image
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(
            propertyName: "TintColor",
            returnType: typeof(Color),
            declaringType: typeof(TintedCachedImage),
            defaultValue: Color.Default);

        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(
            propertyName: "DownsampleToViewSize",
            returnType: typeof(bool),
            declaringType: typeof(TintedCachedImage),
            defaultValue: false);

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }
    }
}
