/*
 * Builds a header from a horizontal row with a one-unit divider beneath it. The row holds a bold
 * title that expands and an edit label kept at the end. Text and EditText copy into the labels,
 * while ShowEdit and ShowDivider only toggle visibility, so the edit text and its visibility must
 * be set separately.
 */
using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// A section title, with an optional edit text at its end (ShowEdit) and an optional divider
    /// under it (ShowDivider).
    /// </summary>
    public class SectionHeader : StackLayout
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(SectionHeader),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((SectionHeader)bindable).textLabel.Text = (string)newValue);

        /// <summary>
        /// The default true matches the divider's initial visibility, so a header shows a divider
        /// unless ShowDivider is set to false. Setting true on a fresh header is no change and does
        /// nothing.
        /// </summary>
        public static readonly BindableProperty ShowDividerProperty = BindableProperty.Create(
            propertyName: "ShowDivider",
            returnType: typeof(bool),
            declaringType: typeof(SectionHeader),
            defaultValue: true,
            propertyChanged: (bindable, oldValue, newValue) => ((SectionHeader)bindable).divider.IsVisible = (bool)newValue);

        public static readonly BindableProperty EditTextProperty = BindableProperty.Create(
            propertyName: "EditText",
            returnType: typeof(string),
            declaringType: typeof(SectionHeader),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((SectionHeader)bindable).editLabel.Text = (string)newValue);

        /// <summary>
        /// The edit label starts hidden. ShowEdit true without EditText shows an empty label, and
        /// EditText alone shows nothing.
        /// </summary>
        public static readonly BindableProperty ShowEditProperty = BindableProperty.Create(
            propertyName: "ShowEdit",
            returnType: typeof(bool),
            declaringType: typeof(SectionHeader),
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) => ((SectionHeader)bindable).editLabel.IsVisible = (bool)newValue);

        private readonly Label textLabel;
        private readonly Label editLabel;
        private readonly BoxView divider;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool ShowDivider
        {
            get { return (bool)GetValue(ShowDividerProperty); }
            set { SetValue(ShowDividerProperty, value); }
        }

        public string EditText
        {
            get { return (string)GetValue(EditTextProperty); }
            set { SetValue(EditTextProperty, value); }
        }

        public bool ShowEdit
        {
            get { return (bool)GetValue(ShowEditProperty); }
            set { SetValue(ShowEditProperty, value); }
        }

        public SectionHeader()
        {
            // Zero spacing puts the divider directly under the row's bottom padding.
            Spacing = 0;

            textLabel = new Label { FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center };
            textLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            editLabel = new Label { HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center, IsVisible = false };
            editLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryAccentColor");
            // A HeightRequest of 1 makes the BoxView a thin rule coloured by the SeparatorColor
            // resource.
            divider = new BoxView { HeightRequest = 1 };
            divider.SetDynamicResource(BoxView.ColorProperty, "SeparatorColor");

            // Padding of 16,16,16,8 (left, top, right, bottom) leaves twice as much space above
            // the title as between it and the divider.
            Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(16, 16, 16, 8), Children = { textLabel, editLabel } });
            Children.Add(divider);
        }
    }
}
