/*
 * Builds the record overview in code from local helpers: a coloured profile banner, a personal
 * details card with tappable rows, a deceased notice, and a health-categories card whose rows are
 * disabled while PageOpenLock is true.
 */
using System;
using Xamarin.Forms;
using MobileHR.Controls;

namespace MobileHR
{
    public partial class RecordDashboardScreen : PatientBaseScreen
    {
        private StackLayout profileViewContainer;
        private BoxView circleView;
        private ScrollView RecordsAvailableView;
        private StackLayout profileSection;
        private Label dobLabel;
        private Label dobAltLabel;
        private Label IHILabel;
        private Label copiedLabel;

        /// <summary>
        /// Builds the layout in code; the named views are assigned to fields after the tree is
        /// built, so later handlers can reach them.
        /// </summary>
        private void InitializeComponent()
        {
            float FrameCornerRadius()
            {
                if (Device.RuntimePlatform == Device.iOS)
                    return 10f;
                if (Device.RuntimePlatform == Device.Android)
                    return 4f;
                return 0f;
            }

            object FindResource(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            Grid CreateDetailRow()
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    MinimumHeightRequest = 50,
                    Padding = new Thickness(16, 12)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                return grid;
            }

            Label CreateCaptionLabel(string text)
            {
                var label = new Label
                {
                    Text = text,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                label.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                label.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
                Grid.SetColumn(label, 0);
                return label;
            }

            Label CreateValueLabel(string colorKey)
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End
                };
                label.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                label.SetDynamicResource(Label.TextColorProperty, colorKey);
                Grid.SetColumn(label, 1);
                return label;
            }

            BoxView CreateDivider()
            {
                var divider = new BoxView { Margin = new Thickness(16, 0, 0, 0) };
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListEndDivider");
                return divider;
            }

            BoxView CreateSeparator()
            {
                var separator = new BoxView
                {
                    HeightRequest = 0.6,
                    Margin = new Thickness(55, 0, 0, 0)
                };
                separator.SetDynamicResource(BoxView.ColorProperty, "SeparatorColor");
                return separator;
            }

            MyHRListItemView CreateCategoryItem(string text, string icon, string busyPath, string unseenPath, EventHandler tapped)
            {
                var item = new MyHRListItemView();
                item.SetValue(MyHRListItemView.TextProperty, text);
                item.SetValue(MyHRListItemView.IconProperty, icon);
                item.SetBinding(MyHRListItemView.IsBusyProperty, busyPath);
                item.SetBinding(MyHRListItemView.HasUnseenContentProperty, unseenPath);
                item.SetBinding(VisualElement.IsEnabledProperty, new Binding("PageOpenLock", converter: (IValueConverter)FindResource("InvertBoolean")));
                var tap = new TapGestureRecognizer();
                tap.Tapped += tapped;
                item.GestureRecognizers.Add(tap);
                return item;
            }

            Title = "Record Overview";
            this.SetDynamicResource(VisualElement.BackgroundColorProperty, "HighlightBackgroundColor");

            var rootLayout = new StackLayout { Spacing = 0 };

            // Profile
            var profileContainer = new StackLayout();
            profileContainer.SetDynamicResource(VisualElement.BackgroundColorProperty, "NavBarColor");

            var profileRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16, 12),
                Spacing = 16
            };

            var avatarGrid = new Grid
            {
                MinimumWidthRequest = 50,
                MinimumHeightRequest = 50,
                WidthRequest = 50,
                HeightRequest = 50
            };

            var circleBox = new BoxView
            {
                CornerRadius = new CornerRadius(25),
                MinimumWidthRequest = 50,
                MinimumHeightRequest = 50,
                WidthRequest = 50,
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            circleBox.SetBinding(VisualElement.BackgroundColorProperty, "RecordColor");
            avatarGrid.Children.Add(circleBox);

            var initialsLabel = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            initialsLabel.SetBinding(Label.TextProperty, "SelectedProfile.Initials");
            initialsLabel.SetDynamicResource(Label.TextColorProperty, "FrameButtonColor");
            avatarGrid.Children.Add(initialsLabel);
            profileRow.Children.Add(avatarGrid);

            var nameStack = new StackLayout
            {
                Spacing = 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var nameLabel = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, "SelectedProfile.Name");
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            nameStack.Children.Add(nameLabel);

            var relationshipLabel = new Label { TextColor = new Color(1, 1, 1, 0.627451) };
            relationshipLabel.SetBinding(Label.TextProperty, "SelectedProfile.RelationshipType");
            relationshipLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
            nameStack.Children.Add(relationshipLabel);

            profileRow.Children.Add(nameStack);
            profileContainer.Children.Add(profileRow);
            rootLayout.Children.Add(profileContainer);

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetDynamicResource(RefreshView.RefreshColorProperty, "SecondaryTextColor");

            var scrollView = new ScrollView
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var contentStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var detailsSection = new StackLayout { Spacing = 0 };
            var detailsStack = new StackLayout { Spacing = 2 };

            var personalHeader = new SectionHeader();
            personalHeader.SetValue(SectionHeader.TextProperty, "Personal Details");
            personalHeader.SetValue(SectionHeader.ShowDividerProperty, false);
            detailsStack.Children.Add(personalHeader);

            var detailsFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(16, 4, 16, 8),
                IsClippedToBounds = true,
                CornerRadius = FrameCornerRadius()
            };
            detailsFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "FrameButtonColor");

            var detailsList = new StackLayout { Spacing = 0 };

            var genderRow = CreateDetailRow();
            genderRow.Children.Add(CreateCaptionLabel("Gender"));
            var genderValue = CreateValueLabel("PrimaryTextColor");
            genderValue.SetBinding(Label.TextProperty, "SelectedProfile.Gender");
            genderRow.Children.Add(genderValue);
            detailsList.Children.Add(genderRow);

            detailsList.Children.Add(CreateDivider());

            var bornRow = CreateDetailRow();
            var bornTap = new TapGestureRecognizer();
            bornTap.Tapped += DOB_Clicked;
            bornRow.GestureRecognizers.Add(bornTap);
            bornRow.Children.Add(CreateCaptionLabel("Born"));

            var dateOfBirthLabel = CreateValueLabel("PrimaryTextColor");
            dateOfBirthLabel.SetBinding(Label.TextProperty, "SelectedProfile.DateOfBirth");
            dateOfBirthLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("UsesDOBAlt", converter: (IValueConverter)FindResource("InvertBoolean")));
            bornRow.Children.Add(dateOfBirthLabel);

            var dateOfBirthAltLabel = CreateValueLabel("PrimaryTextColor");
            dateOfBirthAltLabel.SetBinding(Label.TextProperty, "SelectedProfile.DateOfBirthAlt");
            dateOfBirthAltLabel.SetBinding(VisualElement.IsVisibleProperty, "UsesDOBAlt");
            bornRow.Children.Add(dateOfBirthAltLabel);
            detailsList.Children.Add(bornRow);

            detailsList.Children.Add(CreateDivider());

            var ageRow = CreateDetailRow();
            ageRow.Children.Add(CreateCaptionLabel("Age"));
            var ageValue = CreateValueLabel("PrimaryTextColor");
            ageValue.SetBinding(Label.TextProperty, "SelectedProfile.Age");
            ageRow.Children.Add(ageValue);
            detailsList.Children.Add(ageRow);

            detailsList.Children.Add(CreateDivider());

            var ihiRow = CreateDetailRow();
            var ihiTap = new TapGestureRecognizer();
            ihiTap.Tapped += CopyIHIToClipboard;
            ihiRow.GestureRecognizers.Add(ihiTap);
            ihiRow.Children.Add(CreateCaptionLabel("IHI"));

            var ihiValue = CreateValueLabel("PrimaryTextColor");
            ihiValue.SetBinding(Label.TextProperty, "SelectedProfile.IHI");
            ihiRow.Children.Add(ihiValue);

            var copiedValue = CreateValueLabel("SecondaryTextColor");
            copiedValue.Text = "Copied to Clipboard";
            copiedValue.IsVisible = false;
            ihiRow.Children.Add(copiedValue);
            detailsList.Children.Add(ihiRow);

            detailsList.Children.Add(CreateDivider());
            detailsList.Children.Add(CreateCategoryItem("Personal Details", null, "PersonalDetailsIsBusy", "PDHasUnseenContent", OpenPatientDetailsPage));

            detailsFrame.Content = detailsList;
            detailsStack.Children.Add(detailsFrame);

            var deceasedFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(10),
                Margin = new Thickness(16, 0, 16, 10),
                IsClippedToBounds = true,
                CornerRadius = FrameCornerRadius()
            };
            deceasedFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "CallToActionButtonColor");
            deceasedFrame.SetBinding(VisualElement.IsVisibleProperty, "IsDeceased");

            var deceasedStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            deceasedStack.Children.Add(new TintedCachedImage
            {
                Source = "Info",
                HeightRequest = 24
            });

            var deceasedLabel = new Label
            {
                Text = "This person is deceased",
                VerticalOptions = LayoutOptions.Center
            };
            deceasedLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            deceasedStack.Children.Add(deceasedLabel);

            deceasedFrame.Content = deceasedStack;
            detailsStack.Children.Add(deceasedFrame);

            detailsSection.Children.Add(detailsStack);
            contentStack.Children.Add(detailsSection);

            var categoriesHeader = new SectionHeader();
            categoriesHeader.SetValue(SectionHeader.TextProperty, "Health Categories");
            categoriesHeader.SetValue(SectionHeader.ShowDividerProperty, false);
            contentStack.Children.Add(categoriesHeader);

            var categoriesFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(16, 4, 16, 32),
                IsClippedToBounds = true,
                CornerRadius = FrameCornerRadius()
            };
            categoriesFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "FrameButtonColor");

            var categoriesList = new StackLayout { Spacing = 0 };
            categoriesList.Children.Add(CreateCategoryItem("Allergies", "AllAllergiesIcon.png", "AllergiesIsBusy", "AllergiesHasUnseenContent", OpenAllergies));
            categoriesList.Children.Add(CreateSeparator());
            categoriesList.Children.Add(CreateCategoryItem("Documents", "AllDocsIcon.png", "DocumentsIsBusy", "DocsHasUnseenContent", OpenDocumentsPage));
            categoriesList.Children.Add(CreateSeparator());
            categoriesList.Children.Add(CreateCategoryItem("Immunisations", "AllImmIcon.png", "ImmunisationsIsBusy", "ImmsHasUnseenContent", OpenImmunisationsPage));
            categoriesList.Children.Add(CreateSeparator());
            categoriesList.Children.Add(CreateCategoryItem("Medicare Benefits", "AllBenefitsIcon.png", "MedicareIsBusy", "BenefitsHasUnseenContent", OpenMedicareBenefitsPage));
            categoriesList.Children.Add(CreateSeparator());
            categoriesList.Children.Add(CreateCategoryItem("Medications", "AllMedsIcon.png", "MedicationsIsBusy", "MedsHasUnseenContent", OpenMedications));
            categoriesList.Children.Add(CreateSeparator());
            categoriesList.Children.Add(CreateCategoryItem("Organ Donor Register", "OrganDonorIcon.png", "OrganDonorIsBusy", "OrgansHasUnseenContent", OpenOrganDonorRegisterPage));

            categoriesFrame.Content = categoriesList;
            contentStack.Children.Add(categoriesFrame);

            scrollView.Content = contentStack;
            refreshView.Content = scrollView;
            rootLayout.Children.Add(refreshView);

            profileViewContainer = profileContainer;
            circleView = circleBox;
            RecordsAvailableView = scrollView;
            profileSection = detailsSection;
            dobLabel = dateOfBirthLabel;
            dobAltLabel = dateOfBirthAltLabel;
            IHILabel = ihiValue;
            copiedLabel = copiedValue;

            Content = rootLayout;
        }
    }
}
