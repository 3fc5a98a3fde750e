/*
 * Switches an order view between a PLU template and a categories template, and sizes its item grid
 * from the orientation setting. The constructor picks the starting template from
 * App.Model.IsPluVisible, then sets the column count and item size. TogglePluCommand later swaps
 * templates, stores the choice in Preferences and writes it back to App.Model. The static
 * pluDefault holds the current choice for all instances, and two relay commands hand product
 * search and selection to the OrderPageModel bound as context.
 */
using LanvaVel.Converters;
using LanvaVel.CustomControls;
using LanvaVel.PageModels;
using FenteTia.Common;
using FenteTia.Models;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls.Xaml;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Color = Microsoft.Maui.Graphics.Color;

namespace LanvaVel.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OrderMaster : ContentView
{
    private double itemSize;
    private int columnsCount = 2;
    /// <summary>
    /// Shared by every instance; stays null until the constructor sees PLU visible or a toggle
    /// runs, and the toggle treats null like false, so its first press shows PLU.
    /// </summary>
    private static bool? pluDefault;

    public static BindableProperty CanUserSwitchPLUProperty = BindableProperty.Create(
        nameof(CanUserSwitchPLU),
        typeof(bool),
        typeof(OrderMaster),
        defaultValue: true,
        BindingMode.OneTime  //One time because it has to set on load, and after changed manually, OnPropertyChanged() must be called
        );

    public static BindableProperty ShowHeaderProperty = BindableProperty.Create(
        nameof(ShowHeader),
        typeof(bool),
        typeof(OrderMaster),
        defaultValue: true
        );


    public bool CanUserSwitchPLU
    {
        get => (bool)GetValue(CanUserSwitchPLUProperty);
        set
        {
            if (CanUserSwitchPLU == value)
                return;

            SetValue(CanUserSwitchPLUProperty, value);
            // IsPluVisible reads this property, so its bindings are told to refresh as well.
            OnPropertyChanged(nameof(IsPluVisible));
            OnPropertyChanged(nameof(CanUserSwitchPLU));
        }
    }

    public bool ShowHeader
    {
        get => (bool)GetValue(ShowHeaderProperty);
        set
        {
            if (ShowHeader == value)
                return;

            SetValue(ShowHeaderProperty, value);
            OnPropertyChanged(nameof(ShowHeader));
        }
    }

    public double ItemSize
    {
        get => itemSize;
        set
        {
            if (itemSize == value)
                return;

            itemSize = value;
            OnPropertyChanged();
        }
    }

    public int ColumnsCount
    {
        get => columnsCount;
        set
        {
            if (columnsCount == value)
                return;

            columnsCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True only when the model shows PLU, this view allows switching, and the app setting enables
    /// the toggle.
    /// </summary>
    public bool IsPluVisible => App.Model.IsPluVisible && CanUserSwitchPLU && App.Model.AppSettings.ShowPluToggleSetting;

    public OrderMaster()
    {
        InitializeComponent();

        // Runs before layout, when MAUI reports Width and Height as -1, so under the portrait
        // setting the comparison fails and two columns are chosen.
        OrientationChanged(false);

        if (App.Model.IsPluVisible)
        {
            ControlTemplate = Resources["PLUTemplate"] as ControlTemplate;
            pluDefault = true;
        }
        else
        {
            ControlTemplate = Resources["CategoriesTemplate"] as ControlTemplate;
        }
    }

    /// <summary>
    /// Under the portrait setting a wider-than-tall view gets 1 column and any other shape 2; other
    /// settings take GroupsColumnsSetting as is.
    /// </summary>
    private int SetColumns()
    {
        if (App.Model.AppSettings.OrientationSetting == (int)Services.Orientation.Portait)
        {
            if (Width > Height)   //horizontal
            {
                this.ColumnsCount = 1;
            }
            else
            {
                this.ColumnsCount = 2;
            }
        }
        else
        {
            this.ColumnsCount = App.Model.AppSettings.GroupsColumnsSetting;
        }

        return this.ColumnsCount;
    }

    /// <summary>
    /// Example: one column with isHorizontal true gives 50, one column otherwise 80, and any other
    /// column count 90.
    /// </summary>
    public void OrientationChanged(bool isHorizontal)
    {
        if (SetColumns() == 1)
        {
            if (isHorizontal)
            {
                this.ItemSize = 50;
            }
            else
            {
                this.ItemSize = 80;
            }
        }
        else
        {
            this.ItemSize = 90;
        }
    }

    public ICommand TogglePluCommand
    {
        get
        {
            // Each read of the property builds a new Command.
            return new Command(() =>
            {
                if (pluDefault == true)
                {
                    ControlTemplate = Resources["CategoriesTemplate"] as ControlTemplate;
                    pluDefault = false;
                }
                else
                {
                    ControlTemplate = Resources["PLUTemplate"] as ControlTemplate;
                    pluDefault = true;
                    (BindingContext as OrderPageModel).KeyboardText = string.Empty;
                }

                // Saved and mirrored to App.Model so an OrderMaster built later starts on the same
                // template.
                Preferences.Set("IsPluVisible", (bool)pluDefault);
                App.Model.IsPluVisible = (bool)pluDefault;
            });
        }
    }

    /// <summary>
    /// Passes ProductSelectCommand along, so a product picked in search comes back through
    /// ProductSelect to the order page model.
    /// </summary>
    [RelayCommand]
    private void ShowProductSearch() 
    {
        (BindingContext as OrderPageModel)?.PushPageModel<ProductSearchPageModel>(ProductSelectCommand, true);
    }

    [RelayCommand]
    public void ProductSelect(ProductModel product)
    {
        (BindingContext as OrderPageModel)?.ProductSelectCommand.Execute(product);
    }
}
