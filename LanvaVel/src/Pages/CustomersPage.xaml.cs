/*
 * Builds the customers page in code: a title bar with back, search and add buttons, and a
 * single-selection customer list with an edit form placed over it in the same grid cell. Every
 * control binds by name to the page's binding context, and IsEditing, with an inverse converter,
 * switches between list and form.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Maui.Behaviors;
using LanvaVel.CustomControls;
using PrisaRix.Xaml.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Pages
{
    public partial class CustomersPage : ContentPage
    {
        CollectionView lstCustomers;

        // Both orientations show the same customer row (CustomersPage.CustomerItemTemplate).
        private object LoadPortraitCustomersTemplate() => CreateCustomerItem();

        private object LoadLandscapeCustomersTemplate() => CreateCustomerItem();

        /// <summary>
        /// MemberNotNull tells the compiler that lstCustomers is set once this method returns.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("lstCustomers")]
        private void InitializeComponent()
        {
            INameScope namescope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, namescope);

            lstCustomers = new CollectionView();
            namescope.RegisterName("lstCustomers", lstCustomers);
            if (lstCustomers.StyleId == null)
            {
                lstCustomers.StyleId = "lstCustomers";
            }

            DataTemplate landscapeTemplate = new DataTemplate(LoadLandscapeCustomersTemplate);
            Resources.Add("LandscapeCustomersTemplate", landscapeTemplate);
            DataTemplate portraitTemplate = new DataTemplate(LoadPortraitCustomersTemplate);
            Resources.Add("PortraitCustomersTemplate", portraitTemplate);

            // Title bar
            Grid titleGrid = new Grid();
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition());
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            StackLayout titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            Button backButton = new Button
            {
                Text = "\uF177",
                BackgroundColor = Colors.Transparent,
                WidthRequest = 50,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                FontFamily = "FontAwesome",
                TextColor = (Color)new OnPlatform<Color>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "iOS" }, Value = Colors.Black },
                        new On { Platform = new List<string> { "Android" }, Value = Colors.White }
                    }
                }
            };
            backButton.SetBinding(Button.CommandProperty, "GoBackCommand");
            titleLayout.Children.Add(backButton);

            Label titleLabel = new Label();
            titleLabel.SetValue(Label.TextProperty, Translate("AddNewCustomer", titleLabel, Label.TextProperty));
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, "IsEditing");
            titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            titleLabel.VerticalTextAlignment = TextAlignment.Center;
            titleLabel.Margin = new Thickness(5, 0, 0, 0);
            titleLabel.TextColor = (Color)new OnPlatform<Color>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = Colors.Black },
                    new On { Platform = new List<string> { "Android" }, Value = Colors.White }
                }
            };
            titleLayout.Children.Add(titleLabel);

            SearchBar searchBar = new SearchBar();
            searchBar.SetBinding(SearchBar.TextProperty, "Filter");
            searchBar.SetBinding(VisualElement.IsVisibleProperty, "IsEditing", converter: (IValueConverter)Application.Current.Resources["InverseBoolCnv"]);
            UserStoppedTypingBehavior stoppedTypingBehavior = new UserStoppedTypingBehavior
            {
                StoppedTypingTimeThreshold = 400,
                MinimumLengthThreshold = 2,
                ShouldDismissKeyboardAutomatically = true
            };
            stoppedTypingBehavior.SetBinding(UserStoppedTypingBehavior.CommandProperty, "SearchCommand");
            searchBar.Behaviors.Add(stoppedTypingBehavior);
            titleLayout.Children.Add(searchBar);

            titleGrid.Children.Add(titleLayout);

            Button addNewButton = new Button
            {
                Text = "\uF234",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Colors.Transparent,
                FontFamily = "FontAwesome"
            };
            Grid.SetColumn(addNewButton, 1);
            addNewButton.SetBinding(Button.CommandProperty, "AddNewCommand");
            addNewButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditing", converter: (IValueConverter)Application.Current.Resources["InverseBoolCnv"]);
            addNewButton.TextColor = (Color)new OnPlatform<Color>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = Colors.Black },
                    new On { Platform = new List<string> { "Android" }, Value = Colors.White }
                }
            };
            titleGrid.Children.Add(addNewButton);

            NavigationPage.SetTitleView(this, titleGrid);

            // Page content
            Grid contentGrid = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0)
            };

            lstCustomers.SelectionMode = SelectionMode.Single;
            lstCustomers.SetBinding(ItemsView.ItemsSourceProperty, "Customers");
            lstCustomers.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "SelectionCommand");
            lstCustomers.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedCustomer", BindingMode.TwoWay);
            lstCustomers.ItemTemplate = portraitTemplate;
            contentGrid.Children.Add(lstCustomers);

            Frame editFrame = new Frame
            {
                Padding = new Thickness(0)
            };
            editFrame.SetBinding(VisualElement.IsVisibleProperty, "IsEditing");
            editFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, Color.FromArgb("#121212"));

            ScrollView editScroll = new ScrollView();
            StackLayout formLayout = new StackLayout();

            Style entryStyle = new Style(typeof(TitledEntry));
            Setter paddingSetter = new Setter { Property = Microsoft.Maui.Controls.Layout.PaddingProperty };
            paddingSetter.Value = CreateThemeBinding(paddingSetter, new Thickness(0), new Thickness(10), new Thickness(0));
            entryStyle.Setters.Add(paddingSetter);
            entryStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5) });
            Setter backgroundSetter = new Setter { Property = VisualElement.BackgroundColorProperty };
            backgroundSetter.Value = CreateThemeBinding(backgroundSetter, Colors.Transparent, Color.FromArgb("#292929"), Colors.Transparent);
            entryStyle.Setters.Add(backgroundSetter);
            formLayout.Resources.Add(entryStyle);

            TitledEntry nameEntry = new TitledEntry();
            nameEntry.SetValue(TitledBaseControl.TitleProperty, Translate("Name", nameEntry, TitledBaseControl.TitleProperty));
            nameEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.lastname");
            formLayout.Children.Add(nameEntry);

            Grid vatIdGrid = new Grid();
            vatIdGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Transparent, Color.FromArgb("#292929"));
            vatIdGrid.ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(30)));
            vatIdGrid.Margin = new Thickness(5);
            vatIdGrid.Padding = new Thickness(0);
            vatIdGrid.ColumnSpacing = 0;

            TitledEntry vatIdEntry = new TitledEntry();
            vatIdEntry.SetValue(TitledBaseControl.TitleProperty, Translate("VatId", vatIdEntry, TitledBaseControl.TitleProperty));
            vatIdEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.afm");
            vatIdGrid.Children.Add(vatIdEntry);

            IconTextButton webSearchButton = new IconTextButton();
            Grid.SetColumn(webSearchButton, 1);
            webSearchButton.Margin = new Thickness(-15, 0, 0, 0);
            webSearchButton.SetAppThemeColor(IconTextButton.IconColorProperty, Color.FromArgb("#333"), Color.FromArgb("#d9d9d9"));
            webSearchButton.SetValue(IconTextButton.IconProperty, "f002");
            webSearchButton.BackgroundColor = Colors.Transparent;
            webSearchButton.SetBinding(Button.CommandProperty, "SearchCustomerOnlineCommand");
            vatIdGrid.Children.Add(webSearchButton);

            formLayout.Children.Add(vatIdGrid);

            TitledEntry addressEntry = new TitledEntry();
            addressEntry.SetValue(TitledBaseControl.TitleProperty, Translate("Address", addressEntry, TitledBaseControl.TitleProperty));
            addressEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.address");
            formLayout.Children.Add(addressEntry);

            TitledEntry phoneEntry = new TitledEntry();
            phoneEntry.SetValue(TitledBaseControl.TitleProperty, Translate("Phone", phoneEntry, TitledBaseControl.TitleProperty));
            phoneEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.phone1");
            formLayout.Children.Add(phoneEntry);

            TitledEntry taxOfficeEntry = new TitledEntry();
            taxOfficeEntry.SetValue(TitledBaseControl.TitleProperty, Translate("DOY", taxOfficeEntry, TitledBaseControl.TitleProperty));
            taxOfficeEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.DOY");
            formLayout.Children.Add(taxOfficeEntry);

            TitledEntry postCodeEntry = new TitledEntry();
            postCodeEntry.SetValue(TitledBaseControl.TitleProperty, Translate("PostCode", postCodeEntry, TitledBaseControl.TitleProperty));
            postCodeEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.tk");
            formLayout.Children.Add(postCodeEntry);

            TitledEntry workEntry = new TitledEntry();
            workEntry.SetValue(TitledBaseControl.TitleProperty, Translate("Work", workEntry, TitledBaseControl.TitleProperty));
            workEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.work");
            formLayout.Children.Add(workEntry);

            TitledEntry townEntry = new TitledEntry();
            townEntry.SetValue(TitledBaseControl.TitleProperty, Translate("Town", townEntry, TitledBaseControl.TitleProperty));
            townEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.town");
            formLayout.Children.Add(townEntry);

            TitledEntry commentsEntry = new TitledEntry();
            commentsEntry.SetValue(TitledBaseControl.TitleProperty, Translate("Comments", commentsEntry, TitledBaseControl.TitleProperty));
            commentsEntry.SetBinding(TitledEntry.TextProperty, "SelectedCustomer.sxolia");
            formLayout.Children.Add(commentsEntry);

            Button saveButton = new Button();
            saveButton.SetValue(Button.TextProperty, Translate("Save", saveButton, Button.TextProperty));
            saveButton.Margin = new Thickness(5);
            saveButton.SetBinding(Button.CommandProperty, "SaveEditingCommand");
            formLayout.Children.Add(saveButton);

            editScroll.Content = formLayout;
            editFrame.Content = editScroll;
            contentGrid.Children.Add(editFrame);

            Content = contentGrid;
        }

        /// <summary>
        /// Runs TranslateExtension outside XAML by supplying the target object and property that a
        /// XAML parser would normally provide.
        /// </summary>
        private static object Translate(string key, object target, object targetProperty)
        {
            return new TranslateExtension { Text = key }.ProvideValue(new ValueTargetProvider(target, targetProperty));
        }

        private static BindingBase CreateThemeBinding(Setter setter, object light, object dark, object defaultValue)
        {
            AppThemeBindingExtension themeBinding = new AppThemeBindingExtension
            {
                Light = light,
                Dark = dark,
                Default = defaultValue
            };
            // The target is the reflected Setter.Value property, because the theme binding becomes
            // the setter's value.
            return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(new ValueTargetProvider(setter, typeof(Setter).GetProperty(nameof(Setter.Value))));
        }

        private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
        {
            public ValueTargetProvider(object targetObject, object targetProperty)
            {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            public object GetService(Type serviceType)
            {
                // Other service requests get null, so only extensions that need nothing beyond the
                // target can run here.
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}
