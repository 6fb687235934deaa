/*
 * Builds a news article card in code from five stacked children, and each bindable property pushes
 * its new value into one child when it changes. Setting ID asks an ArticleRepository built on
 * App.manager for HasID of that ID and writes the answer into Tapped. The Tapped callback then
 * recolours the card and shows or hides the "New" label. Most colours are dynamic resource
 * references, so they follow resource changes; the two Tapped colours are instead looked up once
 * on each change.
 */
using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// A news article: its image, title, published date and summary. The page opens Link when
    /// the view is tapped, and sets Tapped to highlight it.
    /// </summary>
    public class ArticleView : StackLayout
    {
        /// <summary>
        /// Runs only when ID changes to a different value, so an ID left at null never queries the
        /// repository and Tapped keeps its false default. A new repository is created on every
        /// change. The HasID result goes through the Tapped property, so the Tapped callback does
        /// all the visual work.
        /// </summary>
        public static readonly BindableProperty IDProperty = BindableProperty.Create(
            propertyName: "ID",
            returnType: typeof(string),
            declaringType: typeof(ArticleView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ArticleView)bindable).Tapped = new Data.Repositories.ArticleRepository(App.manager).HasID((string)newValue));

        /// <summary>
        /// Title, Description and PublishedDate copy the value straight into their label. Callbacks
        /// fire only on a real change, so a property left at null leaves its label empty.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(ArticleView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ArticleView)bindable).titleLabel.Text = (string)newValue);

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            propertyName: "Description",
            returnType: typeof(string),
            declaringType: typeof(ArticleView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ArticleView)bindable).descriptionLabel.Text = (string)newValue);

        /// <summary>
        /// Link has no callback and no child; it only stores the address for whatever handles the
        /// tap.
        /// </summary>
        public static readonly BindableProperty LinkProperty = BindableProperty.Create(
            propertyName: "Link",
            returnType: typeof(string),
            declaringType: typeof(ArticleView),
            defaultValue: default(string));

        public static readonly BindableProperty PublishedDateProperty = BindableProperty.Create(
            propertyName: "PublishedDate",
            returnType: typeof(string),
            declaringType: typeof(ArticleView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ArticleView)bindable).publishedDateLabel.Text = (string)newValue);

        /// <summary>
        /// An empty or null string hides the Image so the card keeps no 160-unit gap. For example,
        /// "" sets Source to "" and IsVisible to false.
        /// </summary>
        public static readonly BindableProperty SourceImageProperty = BindableProperty.Create(
            propertyName: "SourceImage",
            returnType: typeof(string),
            declaringType: typeof(ArticleView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (ArticleView)bindable;
                view.image.Source = (string)newValue;
                view.image.IsVisible = !string.IsNullOrEmpty((string)newValue);
            });

        /// <summary>
        /// True paints SelectionColor and hides "New"; false paints FrameButtonColor and shows it.
        /// Both colours are read from Application.Current.Resources at the moment of change, not by
        /// dynamic reference. Because the default is false, the first run is on the first true.
        /// Until then a card relies on the constructor's dynamic background and the label's default
        /// visibility.
        /// </summary>
        public static readonly BindableProperty TappedProperty = BindableProperty.Create(
            propertyName: "Tapped",
            returnType: typeof(bool),
            declaringType: typeof(ArticleView),
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (ArticleView)bindable;
                view.BackgroundColor = (bool)newValue ? (Color)Application.Current.Resources["SelectionColor"] : (Color)Application.Current.Resources["FrameButtonColor"];
                view.unseenLabel.IsVisible = !(bool)newValue;
            });

        private readonly Image image;
        private readonly Label unseenLabel;
        private readonly Label titleLabel;
        private readonly Label publishedDateLabel;
        private readonly Label descriptionLabel;

        public string ID
        {
            get { return (string)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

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

        public string PublishedDate
        {
            get { return (string)GetValue(PublishedDateProperty); }
            set { SetValue(PublishedDateProperty, value); }
        }

        public string SourceImage
        {
            get { return (string)GetValue(SourceImageProperty); }
            set { SetValue(SourceImageProperty, value); }
        }

        public bool Tapped
        {
            get { return (bool)GetValue(TappedProperty); }
            set { SetValue(TappedProperty, value); }
        }

        public ArticleView()
        {
            Spacing = 6;
            Padding = new Thickness(0, 0, 0, 16);
            SetDynamicResource(BackgroundColorProperty, "FrameButtonColor");

            // Children are created before any property can be set, so every callback above finds
            // its child. The image starts hidden until SourceImage is non-empty.
            image = new Image { HeightRequest = 160, Aspect = Aspect.AspectFill, IsVisible = false };
            titleLabel = new Label { FontAttributes = FontAttributes.Bold, Margin = new Thickness(16, 0) };
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            publishedDateLabel = new Label { Margin = new Thickness(16, 0) };
            publishedDateLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            // The summary is cut to three lines, with an ellipsis at the end of the last one.
            descriptionLabel = new Label { Margin = new Thickness(16, 0), MaxLines = 3, LineBreakMode = LineBreakMode.TailTruncation };
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");

            // Shown until the article has been opened (ArticleRepository keeps the read IDs).
            unseenLabel = new Label { Text = "New", FontAttributes = FontAttributes.Bold, Margin = new Thickness(16, 0) };
            unseenLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryAccentColor");

            // The order of Add is the top-to-bottom order on the card: image, "New", title, date,
            // summary.
            Children.Add(image);
            Children.Add(unseenLabel);
            Children.Add(titleLabel);
            Children.Add(publishedDateLabel);
            Children.Add(descriptionLabel);
        }
    }
}
