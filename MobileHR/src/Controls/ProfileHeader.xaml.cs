/*
 * Shows a header whose two label texts and circle color follow three bindable properties. Each
 * property's change callback writes the new value straight into a child element built by
 * InitializeComponent. The header holds no state of its own beyond the bindable values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Controls
{
    public partial class ProfileHeader : StackLayout
    {

        /// <summary>
        /// Change callbacks run only when the value actually differs, so assigning null while still
        /// at the null default leaves the label untouched.
        /// </summary>
        public static readonly BindableProperty TextProperty =
           BindableProperty.Create("Text", typeof(string), typeof(ProfileHeader), null,
           propertyChanged: (bindable, oldValue, newValue) =>
               (bindable as ProfileHeader).textLabel.Text = (string)newValue);

        public static readonly BindableProperty InitialsProperty =
           BindableProperty.Create("Initials", typeof(string), typeof(ProfileHeader), null,
           propertyChanged: (bindable, oldValue, newValue) =>
               (bindable as ProfileHeader).initialsLabel.Text = (string)newValue);


        /// <summary>
        /// True picks the app's PrimaryAccentColor resource and false picks PrimaryHighlightColor.
        /// Because false is the default, the circle keeps its starting color until IsSelf first
        /// becomes true.
        /// </summary>
        public static readonly BindableProperty IsSelfProperty =
            BindableProperty.Create("IsSelf", typeof(bool), typeof(ProfileHeader), false,
            propertyChanged: (bindable, oldValue, newValue) =>
                (bindable as ProfileHeader).circleView.BackgroundColor = (bool)newValue ? (Color)App.Current.Resources["PrimaryAccentColor"] : (Color)App.Current.Resources["PrimaryHighlightColor"]);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Initials
        {
            get { return (string)GetValue(InitialsProperty); }
            set { SetValue(InitialsProperty, value); }
        }

        public bool IsSelf
        {
            get { return (bool)GetValue(IsSelfProperty); }
            set { SetValue(IsSelfProperty, value); }
        }

        public ProfileHeader()
        {
            InitializeComponent();
        }
    }
}
