/*
 * Builds the general settings page in code. It registers converters and a section style, then
 * stacks the connection, running, printing, mode and version sections in a scroll view, with an
 * activity indicator layered over it in a root grid. Most controls bind to paths and commands on
 * the binding context. The printer switch, radio buttons, paper-size picker and mode picker are
 * kept in fields and wired to event handlers.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Converters;
using LanvaVel.Converters;
using LanvaVel.Services;
using LanvaVel.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace LanvaVel.Pages;

public partial class GeneralSettingsPage : ContentPage
{
    private Switch useLocalPrinter;
    private RadioButton localPrinterEmbedded;
    private RadioButton externalPrinterRadio;
    private Entry locaPrinterEntry;
    private Picker selfPrintExternalPaperSize;
    private Picker modePicker;
    private Entry loginPassword;

    /// <summary>
    /// This tells nullable analysis that the seven fields are non-null once this method returns,
    /// since each one is assigned below.
    /// </summary>
    [MemberNotNull(nameof(useLocalPrinter), nameof(localPrinterEmbedded), nameof(externalPrinterRadio),
        nameof(locaPrinterEntry), nameof(selfPrintExternalPaperSize), nameof(modePicker), nameof(loginPassword))]
    private void InitializeComponent()
    {
        SetTranslatedValue(this, TitleProperty, "Settings_General");

        Resources.Add("BoolInverter", new NegateBooleanConverter());
        Resources.Add("IsStringNotNullOrEmptyConverter", new IsStringNotNullOrEmptyConverter());
        Resources.Add("IsEqualConverter", new IsEqualConverter());
        Resources.Add("IsNotEqual", new IsNotEqualConverter { DefaultConvertReturnValue = false });
        Resources.Add("AnyConverter", new VariableMultiValueConverter { ConditionType = MultiBindingCondition.Any });
        Resources.Add("AndConverter", new VariableMultiValueConverter { ConditionType = MultiBindingCondition.All });

        var sectionLabel = new Style(typeof(Label));
        sectionLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Title, typeof(Label)) });
        sectionLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
        sectionLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 20) });
        Resources.Add("sectionLabel", sectionLabel);

        var content = new StackLayout { Margin = new Thickness(10, 0) };

        // Connection
        var connectionLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
            Margin = new Thickness(0, 20)
        };
        SetTranslatedValue(connectionLabel, Label.TextProperty, "Settings_Connection");
        content.Children.Add(connectionLabel);

        var serverLabel = new Label();
        SetTranslatedValue(serverLabel, Label.TextProperty, "Settings_Server");
        content.Children.Add(serverLabel);

        var serverGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(50))),
            ColumnSpacing = 0,
            Margin = new Thickness(0, 0, 0, 20)
        };
        var serverEntry = new Entry();
        serverEntry.SetBinding(Entry.TextProperty, "Settings.ServerSetting");
        serverEntry.TextChanged += Entry_TextChanged;
        serverGrid.Add(serverEntry);
        var searchServerButton = new Button { Text = "\uF002", FontFamily = "FontAwesome" };
        searchServerButton.SetBinding(Button.CommandProperty, "SearchServerCommand");
        ApplyButtonTheme(searchServerButton);
        serverGrid.Add(searchServerButton, 1);
        content.Children.Add(serverGrid);

        var tenantKeyLabel = new Label { Text = "Κλειδί εγγραφής" };
        tenantKeyLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCloud");
        content.Children.Add(tenantKeyLabel);

        var tenantKeyGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(50)))
        };
        tenantKeyGrid.SetBinding(VisualElement.IsVisibleProperty, "IsCloud");
        var tenantKeyEntry = new Entry();
        tenantKeyEntry.SetBinding(Entry.TextProperty, "Settings.TenantKeySetting");
        tenantKeyEntry.TextChanged += Entry_TextChanged;
        tenantKeyGrid.Add(tenantKeyEntry);
        var scanKeyButton = new Button
        {
            Text = "\uF029",
            FontFamily = "FontAwesome",
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
            HorizontalOptions = LayoutOptions.End
        };
        ApplyButtonTheme(scanKeyButton);
        scanKeyButton.SetBinding(Button.CommandProperty, "ScanApiKeyQRCommand");
        tenantKeyGrid.Add(scanKeyButton, 1);
        content.Children.Add(tenantKeyGrid);

        var stationLabel = new Label();
        SetTranslatedValue(stationLabel, Label.TextProperty, "Settings_Station");
        content.Children.Add(stationLabel);

        var stationEntry = new Entry { Keyboard = Keyboard.Numeric };
        stationEntry.SetBinding(Entry.TextProperty, "Settings.StationSetting");
        stationEntry.TextChanged += Entry_TextChanged;
        content.Children.Add(stationEntry);

        // Running
        var runningLabel = new Label { Style = sectionLabel };
        SetTranslatedValue(runningLabel, Label.TextProperty, "Settings_Running");
        content.Children.Add(runningLabel);

        var orientationLabel = new Label();
        SetTranslatedValue(orientationLabel, Label.TextProperty, "Orientation");
        content.Children.Add(orientationLabel);

        var orientationPicker = new Picker { Title = "Orientation" };
        orientationPicker.SetBinding(Picker.ItemsSourceProperty, "Orientation");
        orientationPicker.SetBinding(Picker.SelectedIndexProperty, "OrientationSelection");
        content.Children.Add(orientationPicker);

        content.Children.Add(CreateSeparator());
        content.Children.Add(CreateToggleRow("Settings_ConfirmCloseAfterPayoff", "Settings.ConfirmCloseOnPayoffSetting", 1.2));
        content.Children.Add(CreateSeparator());
        content.Children.Add(CreateToggleRow("Settings_ShowChangeWindow", "Settings.ShowChangeSetting"));
        content.Children.Add(CreateSeparator());
        content.Children.Add(CreateToggleRow("Settings_T9Keyboard", "Settings.UseT9KeyboardSetting"));
        content.Children.Add(CreateSeparator());
        content.Children.Add(CreateToggleRow("Settings_ShowPluToggleButton", "Settings.ShowPluToggleSetting"));
        content.Children.Add(CreateSeparator());
        content.Children.Add(CreateToggleRow("Settings_ShowDepaButton", "Settings.ShowDepaButtonSetting"));
        content.Children.Add(CreateSeparator());

        // Printing
        content.Children.Add(new Label { Text = "Printing", Style = sectionLabel });

        var localPrinterGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(70)))
        };
        var localPrinterLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
        SetTranslatedValue(localPrinterLabel, Label.TextProperty, "UseLocalPrinter");
        localPrinterGrid.Add(localPrinterLabel);
        useLocalPrinter = new Switch();
        useLocalPrinter.Toggled += useLocalPrinter_Toggled;
        localPrinterGrid.Add(useLocalPrinter, 1);
        content.Children.Add(localPrinterGrid);

        var printerTypeGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star))
        };
        printerTypeGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsToggled", source: useLocalPrinter));
        localPrinterEmbedded = new RadioButton { Content = "Embedded" };
        localPrinterEmbedded.CheckedChanged += embeddedPrinterRadioCheckedChange;
        localPrinterEmbedded.SetBinding(VisualElement.IsEnabledProperty, "HasEmbeddedPrinter");
        printerTypeGrid.Add(localPrinterEmbedded);
        externalPrinterRadio = new RadioButton { Content = "External" };
        externalPrinterRadio.CheckedChanged += externalPrinterRadioCheckedChange;
        printerTypeGrid.Add(externalPrinterRadio, 1);
        content.Children.Add(printerTypeGrid);

        var externalPrinterGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(40)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(80)))
        };
        externalPrinterGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsToggled", source: useLocalPrinter));
        locaPrinterEntry = new Entry { Placeholder = "bluetooth device" };
        locaPrinterEntry.SetBinding(Entry.TextProperty, "Settings.LocalPrinterSetting");
        externalPrinterGrid.Add(locaPrinterEntry, 1);
        var selectPrinterButton = new Button
        {
            Margin = new Thickness(0, 5, 0, 0),
            ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 10, Glyph = "\uF002" }
        };
        selectPrinterButton.SetBinding(Button.CommandProperty, "SelectLocalPrinterCommand");
        externalPrinterGrid.Add(selectPrinterButton, 0);
        selfPrintExternalPaperSize = new Picker { HorizontalOptions = LayoutOptions.Start, WidthRequest = 80 };
        selfPrintExternalPaperSize.SelectedIndexChanged += selfPrintExternalPaperSize_SelectedIndexChanged;
        selfPrintExternalPaperSize.Items.Add("80mm");
        selfPrintExternalPaperSize.Items.Add("58mm");
        selfPrintExternalPaperSize.Items.Add("40mm");
        externalPrinterGrid.Add(selfPrintExternalPaperSize, 2);
        content.Children.Add(externalPrinterGrid);

        // Mode
        content.Children.Add(new Label { Text = "Mode", Style = sectionLabel });

        var modeGrid = new Grid();
        modePicker = new Picker { Margin = new Thickness(0, 5) };
        modePicker.SelectedIndexChanged += modePickerChanged;
        modePicker.Items.Add("-");
        modePicker.Items.Add("Kiosk");
        modePicker.Items.Add("Customer Queue");
        modePicker.Items.Add("Kitchen");
        modePicker.Items.Add("Order Status (Customer Queue)");
        modePicker.Items.Add("Order Status (Kitchen)");
        modeGrid.Children.Add(modePicker);
        content.Children.Add(modeGrid);

        loginPassword = new Entry { Margin = new Thickness(0, 5), IsPassword = true, Placeholder = "Login password" };
        loginPassword.SetBinding(Entry.TextProperty, "Settings.LoginPassword");
        content.Children.Add(loginPassword);

        // Version
        content.Children.Add(new Label { Text = "Version", Margin = new Thickness(0, 0, 0, 10), Style = sectionLabel });

        var versionLabel = new Label { FontSize = 16, Margin = new Thickness(5, 0) };
        versionLabel.SetBinding(Label.TextProperty, "ApplicationVersion");
        content.Children.Add(versionLabel);

        var checkUpdatesButton = new Button
        {
            ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 20, Glyph = "\uF002" },
            ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 3),
            Margin = new Thickness(0, 10),
            HeightRequest = 40
        };
        SetTranslatedValue(checkUpdatesButton, Button.TextProperty, "CheckForUpdates");
        ApplyButtonTheme(checkUpdatesButton);
        checkUpdatesButton.SetBinding(Button.CommandProperty, "CheckUpdateCommand");
        content.Children.Add(checkUpdatesButton);

        var activityIndicator = new ActivityIndicator
        {
            IsRunning = false,
            IsVisible = false,
            IsEnabled = false,
            WidthRequest = 50,
            HeightRequest = 50,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        activityIndicator.SetAppTheme(ActivityIndicator.ColorProperty, FindResource("IndicatorColor"), FindResource("DarkAccentColor"));

        var root = new Grid();
        root.Children.Add(new ScrollView { Content = content });
        root.Children.Add(activityIndicator);
        Content = root;
    }

    private static void SetTranslatedValue(BindableObject target, BindableProperty property, string key)
    {
        // The extension is given no service provider. It may return either a binding or a plain
        // value, so both cases are applied.
        object value = new TranslateExtension { Text = key }.ProvideValue(null!);
        if (value is BindingBase binding)
            target.SetBinding(property, binding);
        else
            target.SetValue(property, value);
    }

    private static void ApplyButtonTheme(Button button)
    {
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#d9d9d9"), Color.FromArgb("#292929"));
        button.SetAppThemeColor(Button.TextColorProperty, Color.FromArgb("#333"), Color.FromArgb("#d9d9d9"));
    }

    private static BoxView CreateSeparator()
    {
        var separator = new BoxView { HeightRequest = 1, Margin = new Thickness(5, 0) };
        separator.SetAppThemeColor(BoxView.ColorProperty, Color.FromArgb("#d9d9d9"), Color.FromArgb("#292929"));
        return separator;
    }

    /// <summary>
    /// The label fills the star column and the switch takes the auto column. The line height is set
    /// only when a value is passed, such as 1.2 for the confirm-close row.
    /// </summary>
    private static Grid CreateToggleRow(string textKey, string settingPath, double? lineHeight = null)
    {
        var row = new Grid
        {
            HeightRequest = 55,
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
            Margin = new Thickness(5, 0)
        };

        var label = new Label { VerticalTextAlignment = TextAlignment.Center };
        SetTranslatedValue(label, Label.TextProperty, textKey);
        if (lineHeight.HasValue)
            label.LineHeight = lineHeight.Value;
        row.Add(label);

        var toggle = new Switch { VerticalOptions = LayoutOptions.Center };
        toggle.SetBinding(Switch.IsToggledProperty, settingPath);
        row.Add(toggle, 1);

        return row;
    }

    /// <summary>
    /// Page resources are checked before application resources. The method returns null when
    /// neither has the key.
    /// </summary>
    private object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
