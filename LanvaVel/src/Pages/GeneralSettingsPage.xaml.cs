/*
 * Code-behind for a settings page that copies stored printer and mode settings into its controls
 * and writes user changes back to the SettingsPageModel held as BindingContext. OnAppearing clears
 * the initializing flag, fills the toggle, radios and pickers from the stored strings, and sets
 * isInitialized last. The local-printer toggle handler and the two radio-change handlers ignore
 * events until then. Picker handlers turn selected indexes back into stored strings.
 */
using LanvaVel.PageModels;
using FenteTia.Proxy;
using PrisaRix.Templates;

namespace LanvaVel.Pages;

public partial class GeneralSettingsPage : ContentPage
{
    /// <summary>
    /// Stays false until OnAppearing has set every control, so the guarded handlers skip events
    /// that the setup assignments themselves raise.
    /// </summary>
    bool isInitialized = false;
    /// <summary>
    /// True until the first OnAppearing, so Entry_TextChanged ignores any text changes that happen
    /// before the page appears.
    /// </summary>
    bool initializing = true;

    public GeneralSettingsPage()
    {
        InitializeComponent();
    }

    private void Entry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (initializing)
            return;

        if (BindingContext is SettingsPageModel pageModel)
        {
            pageModel.RaisePropertyChanged(nameof(pageModel.IsCloud));
        }
        // Any edit disposes the shared proxy and clears the reference, so the old instance is not
        // kept in App.Model.
        if (App.Model.Proxy != null)
        {
            App.Model.Proxy.Dispose();
            App.Model.Proxy = null;
        }
    }

    protected override void OnAppearing()
    {
        initializing = false;
        base.OnAppearing();

        var pageModel = BindingContext as SettingsPageModel;


        // "embedded" selects the embedded radio; any other non-empty value selects the external
        // radio and its paper size; null or empty turns the local printer off.
        if (pageModel.Settings.LocalPrinterSetting == "embedded")
        {
            useLocalPrinter.IsToggled = true;
            localPrinterEmbedded.IsChecked = true;
        }
        else if (pageModel.Settings.LocalPrinterSetting?.Length > 0)
        {
            useLocalPrinter.IsToggled = true;
            localPrinterEmbedded.IsChecked = false;
            externalPrinterRadio.IsChecked = true;

            // The parse result is not checked, so a size that does not parse or matches none of
            // the three cases reaches the default branch and shows index 0.
            Enum.TryParse<ScreenSizes>(pageModel.Settings!.LocalPrinterSizeSetting, out ScreenSizes Size);

            switch (Size)
            {
                case ScreenSizes._80mm:
                    selfPrintExternalPaperSize.SelectedIndex = 0;
                    break;
                case ScreenSizes._58mm:
                    selfPrintExternalPaperSize.SelectedIndex = 1;
                    break;
                case ScreenSizes._40mm:
                    selfPrintExternalPaperSize.SelectedIndex = 2;
                    break;
                default:
                    selfPrintExternalPaperSize.SelectedIndex = 0;
                    break;
            }
        }
        else
        {
            useLocalPrinter.IsToggled = false;
            localPrinterEmbedded.IsChecked = false;
            externalPrinterRadio.IsChecked = false;
        }

        // Row order must match modePickerChanged, e.g. "kitchen" shows row 3, which writes
        // "kitchen" back. An unknown mode shows row 0, which would be written back as "normal".
        modePicker.SelectedIndex = pageModel.Settings.Mode switch
        {
            "kiosk" => 1,
            "customer-queue" => 2,
            "kitchen" => 3,
            "order-status-queue" => 4,
            "order-status-kitchen" => 5,
            _ => 0, // normal
        };

        // The password is needed by every mode but normal, rows 1 on.
        loginPassword.IsVisible = modePicker.SelectedIndex > 0;

        // Set only after all the assignments above, because those assignments can fire the guarded
        // handlers.
        isInitialized = true;
    }

    private void useLocalPrinter_Toggled(object sender, ToggledEventArgs e)
    {
        if (!isInitialized)
            return;

        var pageModel = BindingContext as SettingsPageModel;
        // Toggling either way clears the stored printer, and a radio choice then sets it.
        pageModel.Settings.LocalPrinterSetting = string.Empty;
    }

    private void embeddedPrinterRadioCheckedChange(object sender, CheckedChangedEventArgs e)
    {
        if (!isInitialized)
            return;

        if (e.Value == true)
        {
            var pageModel = BindingContext as SettingsPageModel;
            pageModel.Settings.LocalPrinterSetting = "embedded";
        }
    }

    private void externalPrinterRadioCheckedChange(object sender, CheckedChangedEventArgs e)
    {
        if (!isInitialized)
            return;

        if (e.Value == true)
        {
            var pageModel = BindingContext as SettingsPageModel;
            // Choosing external stores an empty string.
            pageModel.Settings.LocalPrinterSetting = string.Empty;
        }
    }

    private void embdedPrinterChecked(object sender, CheckedChangedEventArgs e)
    {
        var pageModel = BindingContext as SettingsPageModel;


        if (pageModel == null)
            return;

        if (e.Value == false)
        {
            // This handler has no isInitialized guard. Unchecking restores oldLocalPrinter, unless
            // that value was "embedded", in which case the setting stays unchanged.
            if (pageModel.oldLocalPrinter != "embedded")
                pageModel.Settings.LocalPrinterSetting = pageModel.oldLocalPrinter;
        }
        else
        {
            pageModel.Settings.LocalPrinterSetting = "embedded";
        }
    }

    private void kioskmode_Toggled(object sender, ToggledEventArgs e)
    {
    }

    private void selfPrintExternalPaperSize_SelectedIndexChanged(object sender, EventArgs e)
    {
        var pageModel = BindingContext as SettingsPageModel;

        if (pageModel == null)
            return;

        // Index 0, 1 and 2 map to 80mm, 58mm and 40mm, the same order OnAppearing uses. Any other
        // index, including -1 when nothing is selected, writes 80mm.
        if (selfPrintExternalPaperSize.SelectedIndex == 0)
            pageModel.Settings.LocalPrinterSizeSetting = ScreenSizes._80mm.ToString();
        else if (selfPrintExternalPaperSize.SelectedIndex == 1)
            pageModel.Settings.LocalPrinterSizeSetting = ScreenSizes._58mm.ToString();
        else if (selfPrintExternalPaperSize.SelectedIndex == 2)
            pageModel.Settings.LocalPrinterSizeSetting = ScreenSizes._40mm.ToString();
        else
            pageModel.Settings.LocalPrinterSizeSetting = ScreenSizes._80mm.ToString();
    }

    private void modePickerChanged(object sender, EventArgs e)
    {
        var pageModel = BindingContext as SettingsPageModel;

        if (pageModel == null)
            return;

        pageModel.Settings.Mode = modePicker.SelectedIndex switch
        {
            1 => "kiosk",
            2 => "customer-queue",
            3 => "kitchen",
            4 => "order-status-queue",
            5 => "order-status-kitchen",
            _ => "normal",
        };

        // Same rule as in OnAppearing: the password shows for every mode except normal.
        loginPassword.IsVisible = modePicker.SelectedIndex > 0;
    }
}
