/*
 * A StackLayout row control that exposes bindable properties and pushes each new value into a
 * child element created by its XAML, such as a label or an image. The Tapped flag switches the
 * row's background between an app-wide "SelectionColor" resource and transparent. SourceItem
 * copies its value into a private property, and ItemID is a plain property outside the binding
 * system.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItem : StackLayout
    {
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The change handler runs only when the value actually changes, so the label keeps its
        /// XAML text until Text is first set to a non-null value.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(ListItem), null, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => (bindable as ListItem).textLabel.Text = (string)newValue);

        public string Category
        {
            get { return (string)this.GetValue(CategoryProperty); }
            set { this.SetValue(CategoryProperty, value); }
        }

        /// <summary>
        /// Any change, including one to null, sets categoryLabel visible, and nothing in this class
        /// hides it again.
        /// </summary>
        public static readonly BindableProperty CategoryProperty =
            BindableProperty.Create("Category", typeof(string), typeof(ListItem), null, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) =>
            {
                (bindable as ListItem).categoryLabel.Text = (string)newValue;
                (bindable as ListItem).categoryLabel.IsVisible = true;
            });

        public string Detail
        {
            get { return (string)this.GetValue(DetailProperty); }
            set { this.SetValue(DetailProperty, value); }
        }

        public static readonly BindableProperty DetailProperty =
            BindableProperty.Create("Detail", typeof(string), typeof(ListItem), null, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => (bindable as ListItem).detailLabel.Text = (string)newValue);

        public string Date
        {
            get { return (string)this.GetValue(DateProperty); }
            set { this.SetValue(DateProperty, value); }
        }

        /// <summary>
        /// Unlike the other properties, which default to TwoWay, Date defaults to OneWay binding.
        /// </summary>
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create("Date", typeof(string), typeof(ListItem), null, BindingMode.OneWay, null,
            (bindable, oldValue, newValue) => (bindable as ListItem).dateLabel.Text = (string)newValue);

        public string Icon
        {
            get { return (string)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        /// <summary>
        /// The string converts implicitly to an ImageSource before it is assigned to the image's
        /// Source.
        /// </summary>
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create("Icon", typeof(string), typeof(ListItem), null, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => (bindable as ListItem).icon.Source = (string)newValue);
        
        public bool Tapped
        {
            get { return (bool)this.GetValue(TappedProperty); }
            set { this.SetValue(TappedProperty, value); }
        }

        /// <summary>
        /// True looks up "SelectionColor" in Application.Current.Resources and casts it to Color;
        /// false sets Transparent. Because the default is false, setting false first triggers no
        /// handler.
        /// </summary>
        public static readonly BindableProperty TappedProperty =
            BindableProperty.Create("Tapped", typeof(bool), typeof(ListItem), false, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => (bindable as ListItem).BackgroundColor = (bool)newValue ? (Color)Application.Current.Resources["SelectionColor"] : Color.Transparent);


        public object SourceItem
        {
            get { return this.GetValue(SourceItemProperty); }
            set { this.SetValue(SourceItemProperty, value); }
        }

        /// <summary>
        /// Each new value is copied into the private sourceItem property.
        /// </summary>
        public static readonly BindableProperty SourceItemProperty =
            BindableProperty.Create("SourceItem", typeof(object), typeof(ListItem), null, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => (bindable as ListItem).sourceItem = newValue);

        /// <summary>
        /// Bindings cannot target ItemID because it is not a BindableProperty.
        /// </summary>
        public string ItemID { get; set; }

        private object sourceItem { get; set; }

        public ListItem()
        {
            // Creates the named child elements that the change handlers write to.
            InitializeComponent();
        }
    }
}
