/*
 * A settings-row control whose five bindable properties push each new value straight into child
 * views named in its XAML (TextLabel, DetailLabel, IconImage, Arrow, colourBox). Each property's
 * change callback casts the bindable object to SettingsItem and writes one or two child
 * properties. The constructor must run InitializeComponent before any property is set, because the
 * callbacks dereference those children.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsItem : StackLayout
    {

        /// <summary>
        /// Change callbacks run only when the new value differs from the current one. The default
        /// null therefore never reaches the label unless Text is set back to null after holding
        /// another value.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(SettingsItem),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var settingsItem = bindable as SettingsItem;

                settingsItem.TextLabel.Text = (string)newValue;
            });

        public static readonly BindableProperty DetailProperty = BindableProperty.Create(
            propertyName: "Detail",
            returnType: typeof(string),
            declaringType: typeof(SettingsItem),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var settingsItem = bindable as SettingsItem;

                settingsItem.DetailLabel.Text = (string)newValue;
            });

        public static readonly BindableProperty IconProperty = BindableProperty.Create(
            propertyName: "Icon",
            returnType: typeof(string),
            declaringType: typeof(SettingsItem),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var settingsItem = bindable as SettingsItem;

                settingsItem.IconImage.Source = (string)newValue;
            });

        /// <summary>
        /// The registered name is "ShowArrow", matching the property below rather than this field.
        /// Because the default is false, the callback never runs for false at startup, so the arrow
        /// keeps whatever visibility the XAML gives it until ShowArrow becomes true.
        /// </summary>
        public static readonly BindableProperty ArrowProperty = BindableProperty.Create(
            propertyName: "ShowArrow",
            returnType: typeof(bool),
            declaringType: typeof(SettingsItem),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var settingsItem = bindable as SettingsItem;

                // A null value counts as false, which hides the arrow.
                settingsItem.Arrow.IsVisible = newValue != null && (bool)newValue;
            });

        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(
            propertyName: "ForegroundColor",
            returnType: typeof(string),
            declaringType: typeof(SettingsItem),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var settingsItem = bindable as SettingsItem;

                // A null or empty value leaves the previous colours in place. A value such as
                // "#FF0000" sets both the title text and the colour box to red.
                if (!string.IsNullOrEmpty((string)newValue))
                {
                    settingsItem.TextLabel.TextColor = Color.FromHex((string)newValue);
                    settingsItem.colourBox.BackgroundColor = Color.FromHex((string)newValue);
                }
            });

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Detail
        {
            get { return (string)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool ShowArrow
        {
            get { return (bool)GetValue(ArrowProperty); }
            set { SetValue(ArrowProperty, value); }
        }

        public string ForegroundColor
        {
            get { return (string)GetValue(ForegroundColorProperty); }
            set { SetValue(ForegroundColorProperty, value); }
        }

        public SettingsItem()
        {
			InitializeComponent();
			// This must follow InitializeComponent, which creates colourBox. The radius is 8 on
			// iOS and 15 on every other platform.
			colourBox.CornerRadius = Device.RuntimePlatform == Device.iOS ? 8 : 15;
        }

    }
}
