/*
 * Builds a vertically centred block of three labels to stand in for an empty list. Title and
 * Description copy into their labels. Link only toggles whether the "Learn More" label is shown,
 * and the tap handler reads Link again at tap time, so it opens the current address.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// Shown in place of an empty list: a title, a description and, when Link is set, a "Learn
    /// More" line that opens the link in the browser.
    /// </summary>
    public class NoItemsView : StackLayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(NoItemsView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((NoItemsView)bindable).titleLabel.Text = (string)newValue);

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            propertyName: "Description",
            returnType: typeof(string),
            declaringType: typeof(NoItemsView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((NoItemsView)bindable).descriptionLabel.Text = (string)newValue);

        /// <summary>
        /// Visibility follows the string: null or "" hides "Learn More", and any other text shows
        /// it. The default is null and callbacks fire only on a change, so the label stays hidden
        /// until a non-empty Link is set.
        /// </summary>
        public static readonly BindableProperty LinkProperty = BindableProperty.Create(
            propertyName: "Link",
            returnType: typeof(string),
            declaringType: typeof(NoItemsView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((NoItemsView)bindable).linkLabel.IsVisible = !string.IsNullOrEmpty((string)newValue));

        private readonly Label titleLabel;
        private readonly Label descriptionLabel;
        private readonly Label linkLabel;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string Link
        {
            get { return (string)GetValue(LinkProperty); }
            set { SetValue(LinkProperty, value); }
        }

        public NoItemsView()
        {
            Spacing = 8;
            // Center vertical options place the block in the middle of whatever height the parent
            // gives it.
            VerticalOptions = LayoutOptions.Center;

            titleLabel = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(16, 0) };
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            descriptionLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(16, 0) };
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            linkLabel = new Label { Text = "Learn More", HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            linkLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryAccentColor");

            var linkTap = new TapGestureRecognizer();
            // Builds a Uri from Link at tap time and hands it to the Xamarin.Essentials Launcher,
            // which opens it outside the app. A hidden label takes no taps, so this runs only
            // while Link is non-empty.
            linkTap.Tapped += async (sender, e) => await Launcher.OpenAsync(new Uri(Link));
            linkLabel.GestureRecognizers.Add(linkTap);

            Children.Add(titleLabel);
            Children.Add(descriptionLabel);
            Children.Add(linkLabel);
        }
    }
}
