/*
 * Builds a padded message card as a vertical stack: an image, an emoji-and-title row, the event
 * date, the text and a "Learn More" label. Each property's callback writes into one child. The
 * image, emoji, date and link stay hidden until their property holds a non-empty string, so a
 * message with only a title and text shows just those two. Tapping the link label opens the
 * current Link through the Xamarin.Essentials Launcher.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// A news or event message: an optional image, the emoji and title, the event date, the text
    /// and, when Link is set, a "Learn More" line that opens the link.
    /// </summary>
    public class StaticMessageView : StackLayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(StaticMessageView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((StaticMessageView)bindable).titleLabel.Text = (string)newValue);

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            propertyName: "Description",
            returnType: typeof(string),
            declaringType: typeof(StaticMessageView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((StaticMessageView)bindable).descriptionLabel.Text = (string)newValue);

        /// <summary>
        /// Link only sets visibility here. The tap handler reads the address again, so changing
        /// Link after the view is built still opens the newest value.
        /// </summary>
        public static readonly BindableProperty LinkProperty = BindableProperty.Create(
            propertyName: "Link",
            returnType: typeof(string),
            declaringType: typeof(StaticMessageView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((StaticMessageView)bindable).linkLabel.IsVisible = !string.IsNullOrEmpty((string)newValue));

        /// <summary>
        /// Text and visibility are set together: "" or null hides the date line so it leaves no gap
        /// in the stack. The emoji and image callbacks below follow the same rule.
        /// </summary>
        public static readonly BindableProperty EventDateProperty = BindableProperty.Create(
            propertyName: "EventDate",
            returnType: typeof(string),
            declaringType: typeof(StaticMessageView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (StaticMessageView)bindable;
                view.eventDateLabel.Text = (string)newValue;
                view.eventDateLabel.IsVisible = !string.IsNullOrEmpty((string)newValue);
            });

        public static readonly BindableProperty EmojiProperty = BindableProperty.Create(
            propertyName: "Emoji",
            returnType: typeof(string),
            declaringType: typeof(StaticMessageView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (StaticMessageView)bindable;
                view.emojiLabel.Text = (string)newValue;
                view.emojiLabel.IsVisible = !string.IsNullOrEmpty((string)newValue);
            });

        /// <summary>
        /// For example, setting SourceImage to "" after an image was shown sets Source to "" and
        /// hides the Image, removing its 120-unit height from the card.
        /// </summary>
        public static readonly BindableProperty SourceImageProperty = BindableProperty.Create(
            propertyName: "SourceImage",
            returnType: typeof(string),
            declaringType: typeof(StaticMessageView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (StaticMessageView)bindable;
                view.image.Source = (string)newValue;
                view.image.IsVisible = !string.IsNullOrEmpty((string)newValue);
            });

        private readonly Image image;
        private readonly Label emojiLabel;
        private readonly Label titleLabel;
        private readonly Label eventDateLabel;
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

        public string EventDate
        {
            get { return (string)GetValue(EventDateProperty); }
            set { SetValue(EventDateProperty, value); }
        }

        public string Emoji
        {
            get { return (string)GetValue(EmojiProperty); }
            set { SetValue(EmojiProperty, value); }
        }

        public string SourceImage
        {
            get { return (string)GetValue(SourceImageProperty); }
            set { SetValue(SourceImageProperty, value); }
        }

        public StaticMessageView()
        {
            Spacing = 6;
            Padding = new Thickness(16);
            // The background is a dynamic resource, so it follows changes to FrameButtonColor
            // without rebuilding the card.
            SetDynamicResource(BackgroundColorProperty, "FrameButtonColor");

            image = new Image { HeightRequest = 120, Aspect = Aspect.AspectFill, IsVisible = false };
            // The emoji and title share one row with vertically centred text, so the emoji lines
            // up with the title. While the emoji is hidden, the title starts at the row's left
            // edge.
            emojiLabel = new Label { IsVisible = false, VerticalTextAlignment = TextAlignment.Center };
            titleLabel = new Label { FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            eventDateLabel = new Label { IsVisible = false };
            eventDateLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            descriptionLabel = new Label();
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            linkLabel = new Label { Text = "Learn More", IsVisible = false };
            linkLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryAccentColor");

            var linkTap = new TapGestureRecognizer();
            // The Uri is built from Link at tap time, not at construction. The label is hidden
            // while Link is null or empty, so taps reach it only once Link has text.
            linkTap.Tapped += async (sender, e) => await Launcher.OpenAsync(new Uri(Link));
            linkLabel.GestureRecognizers.Add(linkTap);

            // The order of Add fixes the top-to-bottom order of the card.
            Children.Add(image);
            Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { emojiLabel, titleLabel } });
            Children.Add(eventDateLabel);
            Children.Add(descriptionLabel);
            Children.Add(linkLabel);
        }
    }
}
