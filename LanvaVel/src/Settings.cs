/*
 * Exposes each app setting as a property backed by the MAUI Preferences key-value store, so values
 * persist across launches and are read fresh from the store on every get. Each getter passes a
 * stored key string and a fallback default to Preferences.Get, which returns that default while
 * the key has never been written. Each setter reads the current value through its own getter and
 * returns early when it is equal. Otherwise it writes the new value and then raises
 * PropertyChanged for that property, so bound UI only hears about real changes. A few setters also
 * touch shared app state: two table-related setters raise a flag on App.Model, and the dark-mode
 * setter switches the application theme.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FenteTia;
using PropertyChanged;

namespace LanvaVel;

/// <summary>
/// Excluded from automatic property-change weaving, so notifications come only from the explicit
/// NotifyPropertyChanged calls in the setters; a new property must make that call itself or
/// bindings will not refresh.
/// </summary>
[DoNotNotify]
public class Settings : INotifyPropertyChanged
{

    /// <summary>
    /// Fallbacks returned by the getters when a key is absent; they are never written to the store,
    /// so changing one changes the effective value on any device that has never saved that key.
    /// </summary>
    static readonly string ServerDefault = string.Empty;
    static readonly string TenantKeyDefault = string.Empty;
    /// <summary>
    /// Used as the default of StationSetting, so an unset station reads as 1.
    /// </summary>
    static readonly int PortDefault = 1;
    static readonly string DeviceIdDefault = "";
    static readonly bool AskPeopleDefault = false;
    static readonly bool ConfirmCloseOnPayoffDefault = false;
    static readonly bool TablesAsGridDefault = false;
    static readonly bool ShowTablesOnKeyboardDefault = false;
    /// <summary>
    /// Declared as doubles so the font-size getters resolve to the double overload of
    /// Preferences.Get and the stored type matches what the setters write.
    /// </summary>
    static readonly double TablesFontSizeDefault = 12;
    static readonly double ItemsFontSizeDefault = 10;
    /// <summary>
    /// Typed float so the getter and setter use the float overload of Preferences.Get and
    /// Preferences.Set; an unset limit reads as 0.
    /// </summary>
    static readonly float OrderPriceLimitDefault = 0;
    static readonly int GroupsColumnsDefault = 1;
    static readonly int ItemsColumnsDefault = 2;
    static readonly int ExtrasColumnsDefault = 2;
    static readonly int ViewModeDefault = 1;
    static readonly int OrientationDefault = 2;
    /// <summary>
    /// Read as a plain int, and the setter does no clamping, so whatever integer is assigned
    /// reaches every reader unchanged.
    /// </summary>
    static readonly int HorizontalSplitPorpotionDefault = 40;
    static readonly bool TablesIsMainPageDefault = true;
    static readonly bool AutoAddOrderItemDefault = true;
    static readonly bool UseT9KeyboardDefault = false;
    static readonly int DefaultPAREADefault = 0;
    static readonly int ProductsOrderingDefault = 0;
    static readonly string TablesColorDefault = "";
    static readonly string AdminPassDefault = "";
    static readonly bool AskReceiptDefault = false;
    static readonly int ComplexInvoiceOptionsDefault = 0;
    static readonly bool ShowChangeAfterPaymentDefault = true;
    static readonly bool ShowPluToggleDefault = false;
    static readonly bool ShowDepaButtonDefault = false;
    static readonly bool EnableDarkModeDefault = false;

    /// <summary>
    /// These strings, not the property names, identify the persisted values; renaming one orphans
    /// values already saved under the old name, and the getter falls back to its default.
    /// </summary>
    const string ServerKey = "server_key";
    const string TenantKeyKey = "tenantkey_key";
    const string StationKey = "station_key";
    const string DeviceIdKey = "deviceid_key";
    const string AskPeopleKey = "AskPeople_key";
    const string ConfirmCloseOnPayoffKey = "ConfirmCloseOnPayoff_key";
    const string TablesAsGridKey = "TablesAsGrid_key";
    const string ShowTablesOnKeyboardKey = "ShowTablesOnKeyboard_key";
    const string TablesFontSizeKey = "TablesFontSize_key";
    const string ItemsFontSizeKey = "ItemsFontSize_key";
    const string OrderPriceLimitKey = "OrderPriceLimit_key";
    const string GroupsColumnsKey = "GroupsColumns_key";
    const string ItemsColumnsKey = "ItemsColumns_key";
    const string ExtrasColumnsKey = "ExtrasColumns_key";
    const string ViewModeKey = "ViewMode_key";
    const string OrientationKey = "Orientation_key";
    const string HorizontalSplitPorpotionKey = "HorizontalSplitPorpotion_key";
    /// <summary>
    /// The key string ends in Pages_key while the property does not; it must stay exactly as
    /// written to keep reading values already stored.
    /// </summary>
    const string TablesIsMainPageKey = "TablesIsMainPages_key";
    const string AutoAddOrderItemKey = "AutoAddOrderItem_key";
    const string UseT9KeyboardKey = "UseT9Keyboard_key";
    const string DefaultPAREAKey = "DefaultPAREA_key";
    const string ProductsOrderingKey = "ProductsOrdering_key";
    const string TablesColorKey = "TablesColor_key";
    const string AdminPassKey = "AdminPassKey_key";
    const string AskReceiptKey = "AskReceipt_key";
    const string ComplexInvoiceOptionsKey = "ComplexInvoiceOptions_key";
    const string ShowChangeAfterPaymentKey = "ShowChangeAfterPayment_key";
    const string ShowPluToggleKey = "ShowPluToggle_key";
    const string ShowDepaButtonKey = "ShowDepaButton_key";
    const string EnableDarkModeKey = "EnableDarkMode_key";
    const string PaymentAppKey = "PaymentApp_key";
    const string PaymentAppTerminalIdKey = "PaymentAppTerminalId_key";
    /// <summary>
    /// These three keys carry no _key suffix and are used exactly as written.
    /// </summary>
    const string LocalPrinterKey = "LocalPrinter";
    const string LocalPrinterSizeKey = "LocalPrinterSize";
    const string ModeKey = "Mode_key";
    const string LoginPasswordKey = "LoginPassword_key";
    const string DEPALocalPrintKey = "DEPALocalPrinter";
    const string ReceiptOnOrderKey = "ReceeiptOnOrder_Key";

    /// <summary>
    /// Raised only after a successful write; nothing fires when the assigned value equals the
    /// stored one, or when the store changes without going through these setters.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so each setter calls this with no
    /// argument and listeners receive, for example, "ServerSetting".
    /// </summary>
    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// No caching: every read goes to the store, so two reads can differ if the same key is written
    /// in between.
    /// </summary>
    public string ServerSetting
    {
        get => Preferences.Get(ServerKey, ServerDefault);

        set
        {
            // Ordinal comparison is case-sensitive, so replacing "host" with "Host" counts as a
            // change and is saved and announced.
            if (string.Equals(ServerSetting, value, StringComparison.Ordinal)) { return; }
            // Written before notifying so handlers that read ServerSetting in response already see
            // the new value.
            Preferences.Set(ServerKey, value);
            NotifyPropertyChanged();
        }
    }
    public string TenantKeySetting
    {
        get => Preferences.Get(TenantKeyKey, TenantKeyDefault);

        set
        {
            if (string.Equals(TenantKeySetting, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(TenantKeyKey, value);
            NotifyPropertyChanged();
        }
    }
    public int StationSetting
    {
        // Stored under station_key but defaulted from PortDefault, so a device that never saved a
        // station reads 1.
        get => Preferences.Get(StationKey, PortDefault);

        set
        {
            if (StationSetting == value) { return; }
            Preferences.Set(StationKey, value);
            NotifyPropertyChanged();
        }
    }

    public string DeviceIDSetting
    {
        get => Preferences.Get(DeviceIdKey, DeviceIdDefault);

        set
        {
            if (string.Equals(DeviceIDSetting, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(DeviceIdKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool AskForPeopleSetting
    {
        // Bool settings compare with ==, so assigning the stored value again is a no-op with no
        // write and no event.
        get => Preferences.Get(AskPeopleKey, AskPeopleDefault);

        set
        {
            if (AskForPeopleSetting == value) { return; }
            Preferences.Set(AskPeopleKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool ConfirmCloseOnPayoffSetting
    {
        get => Preferences.Get(ConfirmCloseOnPayoffKey, ConfirmCloseOnPayoffDefault);

        set
        {
            if (ConfirmCloseOnPayoffSetting == value) { return; }
            Preferences.Set(ConfirmCloseOnPayoffKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool TablesAsGridSetting
    {
        get => Preferences.Get(TablesAsGridKey, TablesAsGridDefault);

        set
        {
            if (TablesAsGridSetting == value) { return; }

            // The value is saved before App.Model is touched, so if App.Model is null the setter
            // throws with the new value already persisted and no event raised.
            Preferences.Set(TablesAsGridKey, value);
            // Lets code that reads IsTablesSettingChanged learn that a table-display setting
            // moved; only this setter and the tables font-size setter raise this flag.
            App.Model.IsTablesSettingChanged = true;
            NotifyPropertyChanged();
        }
    }
    public bool ShowTablesOnKeyboardSetting
    {
        get => Preferences.Get(ShowTablesOnKeyboardKey, ShowTablesOnKeyboardDefault);

        set
        {
            // Unlike TablesAsGridSetting, this setter leaves the App.Model flag alone and only
            // saves and notifies.
            if (ShowTablesOnKeyboardSetting == value) { return; }
            Preferences.Set(ShowTablesOnKeyboardKey, value);
            NotifyPropertyChanged();
        }
    }
    public double TablesFontSizeSetting
    {
        get => Preferences.Get(TablesFontSizeKey, TablesFontSizeDefault);

        set
        {
            // Exact double equality: assigning 12 over a stored 12.0 is skipped, while 12.000001
            // counts as a change and is written.
            if (TablesFontSizeSetting == value) { return; }
            Preferences.Set(TablesFontSizeKey, value);
            App.Model.IsTablesSettingChanged = true;
            NotifyPropertyChanged();
        }
    }
    public double ItemsFontSizeSetting
    {
        get => Preferences.Get(ItemsFontSizeKey, ItemsFontSizeDefault);

        set
        {
            // Changes here raise PropertyChanged but do not set the App.Model table flag.
            if (ItemsFontSizeSetting == value) { return; }
            Preferences.Set(ItemsFontSizeKey, value);
            NotifyPropertyChanged();
        }
    }
    public float OrderPriceLimitSetting
    {
        get => Preferences.Get(OrderPriceLimitKey, OrderPriceLimitDefault);

        set
        {
            // Exact float comparison: 0 over 0 is a no-op, 0.5 over 0 is written; a double passed
            // by a caller needs an explicit cast to float first.
            if (OrderPriceLimitSetting == value) { return; }
            Preferences.Set(OrderPriceLimitKey, value);
            NotifyPropertyChanged();
        }
    }
    public int DefaultPAREASetting
    {
        get => Preferences.Get(DefaultPAREAKey, DefaultPAREADefault);

        set
        {
            // Any int is accepted and stored as given; an unset value reads as 0.
            if (DefaultPAREASetting == value) { return; }
            Preferences.Set(DefaultPAREAKey, value);
            NotifyPropertyChanged();
        }
    }
    public int GroupsColumnsSetting
    {
        get => Preferences.Get(GroupsColumnsKey, GroupsColumnsDefault);

        set
        {
            // Column counts have no bounds check, so 0 or a negative number is persisted exactly
            // as assigned.
            if (GroupsColumnsSetting == value) { return; }
            Preferences.Set(GroupsColumnsKey, value);
            NotifyPropertyChanged();
        }
    }
    public int ItemsColumnsSetting
    {
        get => Preferences.Get(ItemsColumnsKey, ItemsColumnsDefault);

        set
        {
            if (ItemsColumnsSetting == value) { return; }
            Preferences.Set(ItemsColumnsKey, value);
            NotifyPropertyChanged();
        }
    }
    public int ExtrasColumnsSetting
    {
        get => Preferences.Get(ExtrasColumnsKey, ExtrasColumnsDefault);

        set
        {
            if (ExtrasColumnsSetting == value) { return; }
            Preferences.Set(ExtrasColumnsKey, value);
            NotifyPropertyChanged();
        }
    }
    public int ViewModeSetting
    {
        get => Preferences.Get(ViewModeKey, ViewModeDefault);

        set
        {
            if (ViewModeSetting == value) { return; }
            Preferences.Set(ViewModeKey, value);
            NotifyPropertyChanged();
        }
    }
    public int OrientationSetting
    {
        get => Preferences.Get(OrientationKey, OrientationDefault);

        set
        {
            if (OrientationSetting == value) { return; }
            Preferences.Set(OrientationKey, value);
            NotifyPropertyChanged();
        }
    }
    public int HorizontalSplitPorpotionSetting
    {
        get => Preferences.Get(HorizontalSplitPorpotionKey, HorizontalSplitPorpotionDefault);

        set
        {
            // Stored as an integer with no range check; an unset value reads as 40.
            if (HorizontalSplitPorpotionSetting == value) { return; }
            Preferences.Set(HorizontalSplitPorpotionKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool TablesIsMainPageSetting
    {
        // Reads the TablesIsMainPages_key entry named by the constant; unset reads as true, so a
        // fresh install gets true until the user changes it.
        get => Preferences.Get(TablesIsMainPageKey, TablesIsMainPageDefault);

        set
        {
            if (TablesIsMainPageSetting == value) { return; }
            Preferences.Set(TablesIsMainPageKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool AutoAddOrderItemSetting
    {
        // Defaults to true, unlike most bool settings here, so an unset value reads as enabled.
        get => Preferences.Get(AutoAddOrderItemKey, AutoAddOrderItemDefault);

        set
        {
            if (AutoAddOrderItemSetting == value) { return; }
            Preferences.Set(AutoAddOrderItemKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool UseT9KeyboardSetting
    {
        get => Preferences.Get(UseT9KeyboardKey, UseT9KeyboardDefault);

        set
        {
            if (UseT9KeyboardSetting == value) { return; }
            Preferences.Set(UseT9KeyboardKey, value);
            NotifyPropertyChanged();
        }
    }
    public int ProductsOrderingSetting
    {
        get => Preferences.Get(ProductsOrderingKey, ProductsOrderingDefault);

        set
        {
            if (ProductsOrderingSetting == value) { return; }
            Preferences.Set(ProductsOrderingKey, value);
            NotifyPropertyChanged();
        }
    }
    public string TablesColorSetting
    {
        // Stored as free text with no format check; an unset value reads as an empty string.
        get => Preferences.Get(TablesColorKey, TablesColorDefault);

        set
        {
            if (string.Equals(TablesColorSetting, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(TablesColorKey, value);
            NotifyPropertyChanged();
        }
    }
    public string AdminPassSetting
    {
        get => Preferences.Get(AdminPassKey, AdminPassDefault);

        set
        {
            // Ordinal comparison, so only an exact, case-sensitive match counts as unchanged.
            if (string.Equals(AdminPassSetting, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(AdminPassKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool AskReceiptSetting
    {
        get => Preferences.Get(AskReceiptKey, AskReceiptDefault);

        set
        {
            if (AskReceiptSetting == value) { return; }
            Preferences.Set(AskReceiptKey, value);
            NotifyPropertyChanged();
        }
    }
    public int ComplexInvoiceOptionsSetting
    {
        get => Preferences.Get(ComplexInvoiceOptionsKey, ComplexInvoiceOptionsDefault);

        set
        {
            if (ComplexInvoiceOptionsSetting == value) { return; }
            Preferences.Set(ComplexInvoiceOptionsKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool ShowChangeSetting
    {
        // The property name differs from its key ShowChangeAfterPayment_key: bindings use the
        // name, the store uses the key; an unset value reads as true.
        get => Preferences.Get(ShowChangeAfterPaymentKey, ShowChangeAfterPaymentDefault);

        set
        {
            if (ShowChangeSetting == value) { return; }
            Preferences.Set(ShowChangeAfterPaymentKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool ShowPluToggleSetting
    {
        get => Preferences.Get(ShowPluToggleKey, ShowPluToggleDefault);

        set
        {
            if (ShowPluToggleSetting == value) { return; }
            Preferences.Set(ShowPluToggleKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool ShowDepaButtonSetting
    {
        get => Preferences.Get(ShowDepaButtonKey, ShowDepaButtonDefault);

        set
        {
            if (ShowDepaButtonSetting == value) { return; }
            Preferences.Set(ShowDepaButtonKey, value);
            NotifyPropertyChanged();
        }
    }
    public bool EnableDarkModeSetting
    {
        // Reading this only returns the stored flag; applying the theme happens solely in the
        // setter when the value actually changes.
        get => Preferences.Get(EnableDarkModeKey, EnableDarkModeDefault);

        set
        {
            if (EnableDarkModeSetting == value) { return; }
            // Persisted before the theme switch, so the stored value is already updated if setting
            // the theme fails.
            Preferences.Set(EnableDarkModeKey, value);

            // Picks Dark or Light explicitly, never Unspecified, so once toggled the app no longer
            // follows the system theme; Application.Current must be non-null here.
            if (value) Application.Current.UserAppTheme = AppTheme.Dark;
            else Application.Current.UserAppTheme = AppTheme.Light;

            NotifyPropertyChanged();
        }
    }
    public string PaymentApp
    {
        // From here on, defaults are inline literals rather than static fields; an unset value
        // reads as an empty string.
        get => Preferences.Get(PaymentAppKey, "");

        set
        {
            if (string.Equals(PaymentApp, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(PaymentAppKey, value);
            NotifyPropertyChanged();
        }
    }
    public string PaymentAppTerminalId
    {
        get => Preferences.Get(PaymentAppTerminalIdKey, "");

        set
        {
            if (string.Equals(PaymentAppTerminalId, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(PaymentAppTerminalIdKey, value);
            NotifyPropertyChanged();
        }
    }
    public string LocalPrinterSetting
    {
        get => Preferences.Get(LocalPrinterKey, "");

        set
        {
            if (string.Equals(LocalPrinterSetting, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(LocalPrinterKey, value);
            NotifyPropertyChanged();
        }
    }
    public string LocalPrinterSizeSetting
    {
        // The printer size is kept as a string, not a number, and is compared ordinally like the
        // other string settings.
        get => Preferences.Get(LocalPrinterSizeKey, "");

        set
        {
            if (string.Equals(LocalPrinterSizeSetting, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(LocalPrinterSizeKey, value);
            NotifyPropertyChanged();
        }
    }
    public string Mode
    {
        // string.Empty and "" are the same value, so this behaves like the other empty-string
        // defaults.
        get => Preferences.Get(ModeKey, string.Empty);

        set
        {
            if (string.Equals(Mode, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(ModeKey, value);
            NotifyPropertyChanged();
        }
    }

    public string LoginPassword
    {
        get => Preferences.Get(LoginPasswordKey, "");

        set
        {
            // Same ordinal, case-sensitive equality check as the other string settings before
            // writing.
            if (string.Equals(LoginPassword, value, StringComparison.Ordinal)) { return; }
            Preferences.Set(LoginPasswordKey, value);
            NotifyPropertyChanged();
        }
    }

    public bool DEPALocalPrinter
    {
        // The constant is named DEPALocalPrintKey but holds DEPALocalPrinter; an unset value reads
        // as false.
        get => Preferences.Get(DEPALocalPrintKey, false);

        set
        {
            if (DEPALocalPrinter == value) { return; }
            Preferences.Set(DEPALocalPrintKey, value);
            NotifyPropertyChanged();
        }
    }

    public int ReceiptOnOrderMode
    {
        // Stored under ReceeiptOnOrder_Key, exactly as the constant spells and capitalises it; any
        // int is accepted and an unset value reads as 0.
        get => Preferences.Get(ReceiptOnOrderKey, 0);

        set
        {
            if (ReceiptOnOrderMode == value) { return; }
            Preferences.Set(ReceiptOnOrderKey, value);
            NotifyPropertyChanged();
        }
    }
}
