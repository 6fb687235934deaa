/*
 * Lays out a ShadowFrame whose content is a horizontal row: a 30-by-30 tinted icon, then a label
 * that fills the remaining width. The Icon and Text properties copy their values into those two
 * children when they change.
 */
using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// A tappable frame showing an icon (a file name) beside a text.
    /// </summary>
    public class FPDButtonFrame : ShadowFrame
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(FPDButtonFrame),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((FPDButtonFrame)bindable).textLabel.Text = (string)newValue);

        /// <summary>
        /// The icon string is passed to the image's Source unchanged and is never checked, so an
        /// empty string still leaves the 30-unit slot in the row.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(
            propertyName: "Icon",
            returnType: typeof(string),
            declaringType: typeof(FPDButtonFrame),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((FPDButtonFrame)bindable).iconImage.Source = (string)newValue);

        private readonly Label textLabel;
        private readonly TintedCachedImage iconImage;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public FPDButtonFrame()
        {
            iconImage = new TintedCachedImage { HeightRequest = 30, WidthRequest = 30, VerticalOptions = LayoutOptions.Center };
            // The tint, text style and frame background all use dynamic resources, so they follow
            // resource changes without rebuilding the control.
            iconImage.SetDynamicResource(TintedCachedImage.TintColorProperty, "PrimaryAccentColor");
            textLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            textLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            SetDynamicResource(BackgroundColorProperty, "HighlightBackgroundColor");

            // Content is set once here; the two properties only change the children inside it,
            // never the row itself.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 16, Children = { iconImage, textLabel } };
        }
    }
}
