/*
 * Shows two stacked labels, a muted name above a primary-coloured value, and keeps them in step
 * with two bindable properties. Setting Text or Detail, by code or by binding, stores the value in
 * the property system, and its changed callback copies the string into the matching label.
 */
using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// One entry of a details list: a name (Text) with its value (Detail) on the line below.
    /// </summary>
    public class TwoRowView : StackLayout
    {
        /// <summary>
        /// The callback casts the sender to TwoRowView and writes the new string straight into
        /// textLabel. The default is null, so an unset property leaves the label blank.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(TwoRowView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((TwoRowView)bindable).textLabel.Text = (string)newValue);

        public static readonly BindableProperty DetailProperty = BindableProperty.Create(
            propertyName: "Detail",
            returnType: typeof(string),
            declaringType: typeof(TwoRowView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((TwoRowView)bindable).detailLabel.Text = (string)newValue);

        /// <summary>
        /// Both labels are created in the constructor, and the property callbacks dereference them,
        /// so they must exist before any Text or Detail value arrives.
        /// </summary>
        private readonly Label textLabel;
        private readonly Label detailLabel;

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

        public TwoRowView()
        {
            Spacing = 2;
            Padding = new Thickness(16, 10);

            textLabel = new Label();
            // The colours are dynamic resource lookups, so replacing these keys recolours the
            // labels without rebuilding them.
            textLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            detailLabel = new Label();
            detailLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");

            // The labels are added in this order so the name sits above its value.
            Children.Add(textLabel);
            Children.Add(detailLabel);
        }
    }
}
