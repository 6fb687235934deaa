/*
 * Lays out one Grid row with a name label in the first column and its value in the second. Text
 * and Detail copy into those labels when they change.
 */
using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// One line of a details list: a name (Text) on the left and its value (Detail) on the right.
    /// </summary>
    public class TwoColumnView : Grid
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(TwoColumnView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((TwoColumnView)bindable).textLabel.Text = (string)newValue);

        public static readonly BindableProperty DetailProperty = BindableProperty.Create(
            propertyName: "Detail",
            returnType: typeof(string),
            declaringType: typeof(TwoColumnView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((TwoColumnView)bindable).detailLabel.Text = (string)newValue);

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

        public TwoColumnView()
        {
            Padding = new Thickness(16, 12);
            // The first column is Auto, as wide as the name; the second is Star and takes all
            // remaining width. Long values therefore wrap inside the space the name leaves rather
            // than squeezing the name.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            textLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            textLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            // End alignment pushes the value to the right edge of its column, so values line up on
            // the right across rows.
            detailLabel = new Label { HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
            detailLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

            // Children.Add(view, left, top) places the name in column 0 and the value in column 1,
            // both in row 0.
            Children.Add(textLabel, 0, 0);
            Children.Add(detailLabel, 1, 0);
        }
    }
}
