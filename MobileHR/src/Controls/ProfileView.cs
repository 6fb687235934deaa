/*
 * Builds one record row in code. A header row holds an initials circle, the name over the
 * relationship, and an optional right-pointing arrow. Under it come a description line, a busy
 * spinner and a stack of immunisation lines. Each bindable property's callback updates one of
 * these children, and Immunisations rebuilds the stack through ShowImmunisations. SourceItem is
 * only stored, with no child, so a tap handler can read the record back from the view. Colours are
 * dynamic resource references, so they follow resource changes.
 */
using System.Collections.Generic;
using MobileHR.Data.Model;
using Xamarin.Forms;

namespace MobileHR.Controls
{
    /// <summary>
    /// A record on the record list: the initials in a circle, the name and relationship, an
    /// optional arrow, and under them the record's highlighted immunisations. SourceItem carries
    /// the record's person for the tap handler.
    /// </summary>
    public class ProfileView : StackLayout
    {
        public static readonly BindableProperty RecordNameProperty = BindableProperty.Create(
            propertyName: "RecordName",
            returnType: typeof(string),
            declaringType: typeof(ProfileView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ProfileView)bindable).nameLabel.Text = (string)newValue);

        public static readonly BindableProperty InitialsProperty = BindableProperty.Create(
            propertyName: "Initials",
            returnType: typeof(string),
            declaringType: typeof(ProfileView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ProfileView)bindable).initialsLabel.Text = (string)newValue);

        public static readonly BindableProperty RelationshipProperty = BindableProperty.Create(
            propertyName: "Relationship",
            returnType: typeof(string),
            declaringType: typeof(ProfileView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ProfileView)bindable).relationshipLabel.Text = (string)newValue);

        /// <summary>
        /// Typed as object and without a callback, so it accepts any value and changes nothing on
        /// screen.
        /// </summary>
        public static readonly BindableProperty SourceItemProperty = BindableProperty.Create(
            propertyName: "SourceItem",
            returnType: typeof(object),
            declaringType: typeof(ProfileView),
            defaultValue: default(object));

        /// <summary>
        /// Swaps the circle's dynamic colour: true uses PrimaryAccentColor, and false goes back to
        /// PrimaryHighlightColor, the constructor's colour. At the default false the callback never
        /// runs, so an unset row keeps the constructor's colour.
        /// </summary>
        public static readonly BindableProperty IsSelfProperty = BindableProperty.Create(
            propertyName: "IsSelf",
            returnType: typeof(bool),
            declaringType: typeof(ProfileView),
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ProfileView)bindable).circleView.SetDynamicResource(BoxView.ColorProperty, (bool)newValue ? "PrimaryAccentColor" : "PrimaryHighlightColor"));

        /// <summary>
        /// Fires only when a different list reference is assigned. Adding items to the list already
        /// set does not redraw, so assign a new list to refresh the lines. Null is accepted and
        /// clears them.
        /// </summary>
        public static readonly BindableProperty ImmunisationsProperty = BindableProperty.Create(
            propertyName: "Immunisations",
            returnType: typeof(List<Immunisation>),
            declaringType: typeof(ProfileView),
            defaultValue: default(List<Immunisation>),
            propertyChanged: (bindable, oldValue, newValue) => ((ProfileView)bindable).ShowImmunisations((List<Immunisation>)newValue));

        /// <summary>
        /// Null or "" hides the description label so it takes no space in the row; any other text
        /// shows it.
        /// </summary>
        public static readonly BindableProperty ImmunisationsDescriptionProperty = BindableProperty.Create(
            propertyName: "ImmunisationsDescription",
            returnType: typeof(string),
            declaringType: typeof(ProfileView),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (ProfileView)bindable;
                view.immunisationsDescriptionLabel.Text = (string)newValue;
                view.immunisationsDescriptionLabel.IsVisible = !string.IsNullOrEmpty((string)newValue);
            });

        /// <summary>
        /// Visibility and spinning move together, so a hidden indicator never keeps animating. The
        /// spinner sits between the description and the immunisation lines and hides neither of
        /// them.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(
            propertyName: "IsBusy",
            returnType: typeof(bool),
            declaringType: typeof(ProfileView),
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (ProfileView)bindable;
                view.busyIndicator.IsVisible = (bool)newValue;
                view.busyIndicator.IsRunning = (bool)newValue;
            });

        /// <summary>
        /// The arrow starts hidden; only ShowArrow true makes it take space at the row's end.
        /// </summary>
        public static readonly BindableProperty ShowArrowProperty = BindableProperty.Create(
            propertyName: "ShowArrow",
            returnType: typeof(bool),
            declaringType: typeof(ProfileView),
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) => ((ProfileView)bindable).arrowImage.IsVisible = (bool)newValue);

        private readonly BoxView circleView;
        private readonly Label initialsLabel;
        private readonly Label nameLabel;
        private readonly Label relationshipLabel;
        private readonly TintedCachedImage arrowImage;
        private readonly Label immunisationsDescriptionLabel;
        private readonly ActivityIndicator busyIndicator;
        private readonly StackLayout immunisationsStack;

        public string RecordName
        {
            get { return (string)GetValue(RecordNameProperty); }
            set { SetValue(RecordNameProperty, value); }
        }

        public string Initials
        {
            get { return (string)GetValue(InitialsProperty); }
            set { SetValue(InitialsProperty, value); }
        }

        public string Relationship
        {
            get { return (string)GetValue(RelationshipProperty); }
            set { SetValue(RelationshipProperty, value); }
        }

        public object SourceItem
        {
            get { return GetValue(SourceItemProperty); }
            set { SetValue(SourceItemProperty, value); }
        }

        public bool IsSelf
        {
            get { return (bool)GetValue(IsSelfProperty); }
            set { SetValue(IsSelfProperty, value); }
        }

        public List<Immunisation> Immunisations
        {
            get { return (List<Immunisation>)GetValue(ImmunisationsProperty); }
            set { SetValue(ImmunisationsProperty, value); }
        }

        public string ImmunisationsDescription
        {
            get { return (string)GetValue(ImmunisationsDescriptionProperty); }
            set { SetValue(ImmunisationsDescriptionProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public bool ShowArrow
        {
            get { return (bool)GetValue(ShowArrowProperty); }
            set { SetValue(ShowArrowProperty, value); }
        }

        public ProfileView()
        {
            Spacing = 8;
            Padding = new Thickness(16, 12);

            // A 40-unit square with a corner radius of half its side (20) draws as a circle.
            circleView = new BoxView { HeightRequest = 40, WidthRequest = 40, CornerRadius = 20 };
            circleView.SetDynamicResource(BoxView.ColorProperty, "PrimaryHighlightColor");
            initialsLabel = new Label { TextColor = Color.White, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            nameLabel = new Label { FontAttributes = FontAttributes.Bold };
            nameLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            relationshipLabel = new Label();
            relationshipLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            // Rotation is clockwise in degrees, so turning the "ArrowDown" image by 270 makes it
            // point right.
            arrowImage = new TintedCachedImage { Source = "ArrowDown", Rotation = 270, HeightRequest = 14, VerticalOptions = LayoutOptions.Center, IsVisible = false };
            arrowImage.SetDynamicResource(TintedCachedImage.TintColorProperty, "SecondaryTextColor");

            // The Grid puts the circle and the initials in the same cell, so the centred label
            // sits on top of the circle. The name column fills and expands, which pushes the arrow
            // to the right edge.
            Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 12,
                Children =
                {
                    new Grid { Children = { circleView, initialsLabel } },
                    new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Children = { nameLabel, relationshipLabel } },
                    arrowImage
                }
            });

            immunisationsDescriptionLabel = new Label { IsVisible = false };
            immunisationsDescriptionLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            busyIndicator = new ActivityIndicator { IsVisible = false, HorizontalOptions = LayoutOptions.Start };
            busyIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "SecondaryTextColor");
            immunisationsStack = new StackLayout { Spacing = 2 };

            // These go below the header row in this order: description, spinner, then immunisation
            // lines.
            Children.Add(immunisationsDescriptionLabel);
            Children.Add(busyIndicator);
            Children.Add(immunisationsStack);
        }

        // One line per immunisation: what it was against and when it was given.
        private void ShowImmunisations(List<Immunisation> immunisations)
        {
            // Clearing first makes each call replace the lines rather than append to them. A null
            // list falls back to an empty one, so the stack ends up empty. For example, two
            // immunisations give two labels, each showing AgainstParenthesesName, a colon and a
            // space, then FormattedDate.
            immunisationsStack.Children.Clear();
            foreach (var immunisation in immunisations ?? new List<Immunisation>())
            {
                var line = new Label { Text = $"{immunisation.AgainstParenthesesName}: {immunisation.FormattedDate}" };
                line.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
                immunisationsStack.Children.Add(line);
            }
        }
    }
}
