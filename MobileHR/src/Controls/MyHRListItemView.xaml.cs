/*
 * Renders one list row: each bindable property has a change callback that copies its new value
 * onto a named child element from the companion XAML, or onto the row's own background. Values
 * reach the callbacks through the wrapper properties below or through data bindings. Xamarin.Forms
 * runs a callback only when the value actually changes, so a property left at its default never
 * touches its element. The child elements exist only once InitializeComponent has run in the
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyHRListItemView : StackLayout
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MyHRListItemView), default(string),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as MyHRListItemView;
                    control.TextLabel.Text = (string)newValue;
                });

        /// <summary>
        /// The default is an empty string, so binding an empty count leaves the label as the XAML
        /// declares it. Any other value, null included, makes the label visible, and nothing here
        /// hides it again.
        /// </summary>
        public static readonly BindableProperty CountProperty =
            BindableProperty.Create(nameof(Count), typeof(string), typeof(MyHRListItemView), "",
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as MyHRListItemView;
                    control.CountLabel.Text = (string)newValue;
                    control.CountLabel.IsVisible = true;
                });

        /// <summary>
        /// The image becomes visible on the first icon change and stays visible, even if a later
        /// value is null.
        /// </summary>
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(MyHRListItemView), default(string),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as MyHRListItemView;
                    control.IconImage.Source = (string)newValue;
                    control.IconImage.IsVisible = true;
                });

        /// <summary>
        /// One flag sets both visibility and animation, so the indicator is shown exactly while it
        /// runs.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(MyHRListItemView), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as MyHRListItemView;
                    control.busyIndicator.IsVisible = (bool)newValue;
                    control.busyIndicator.IsRunning = (bool)newValue;
                });

        /// <summary>
        /// True paints the row with the SelectionColor entry from the application resources. That
        /// entry must exist and hold a Color, or the lookup or the cast throws. False resets the
        /// background to transparent.
        /// </summary>
        public static readonly BindableProperty TappedProperty =
            BindableProperty.Create(nameof(Tapped), typeof(bool), typeof(MyHRListItemView), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as MyHRListItemView;
                    control.BackgroundColor = ((bool)newValue) ? (Color)Application.Current.Resources["SelectionColor"] : Color.Transparent;
                });

        /// <summary>
        /// Shows or hides newContentView directly from the flag.
        /// </summary>
        public static readonly BindableProperty HasUnseenContentProperty =
            BindableProperty.Create(nameof(HasUnseenContent), typeof(bool), typeof(MyHRListItemView), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as MyHRListItemView;
                    control.newContentView.IsVisible = (bool)newValue;
                });

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Count
        {
            get => (string)GetValue(CountProperty);
            set => SetValue(CountProperty, value);
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public bool Tapped
        {
            get => (bool)GetValue(TappedProperty);
            set => SetValue(TappedProperty, value);
        }

        public bool HasUnseenContent
        {
            get => (bool)GetValue(HasUnseenContentProperty);
            set => SetValue(HasUnseenContentProperty, value);
        }

        public MyHRListItemView()
        {
            // Creates the named child elements that every property callback above writes to.
            InitializeComponent();
        }
    }
}
