/*
 * Shows a kiosk product's extras grouped by category and tracks which ones are ticked. Setting
 * either the Product or the KioskService bindable property runs a change callback that reloads
 * extras, but loading only goes ahead once both are set. On load, extras flagged ChkDef with an
 * empty Modif start ticked and go into SelectedExtras, which is two-way bound so the host sees the
 * choices. ExtraCheckCommand then adds or removes extras as the user ticks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LanvaVel.Models.Kiosk;
using LanvaVel.Pages.Kiosk;
using LanvaVel.Services;
using Microsoft.Maui.Controls;
using Microsoft.VisualBasic;
using FenteTia.Models;
using System.ComponentModel;

namespace LanvaVel.Pages.Kiosk;

public partial class KioskExtrasComponent : ContentView {
    public static readonly BindableProperty ProductProperty = BindableProperty.Create(
        nameof(Product),
        typeof(ProductModel),
        typeof(KioskExtrasComponent),
        null,
        BindingMode.OneWay,
        null,
        productChanged
    );

    public static readonly BindableProperty KioskServiceProperty = BindableProperty.Create(
        nameof(KioskService),
        typeof(KioskService),
        typeof(KioskExtrasComponent),
        null,
        BindingMode.OneWay,
        null,
        KioskServiceChanged
    );


    public static readonly BindableProperty SelectedExtrasProperty = BindableProperty.Create(
        nameof(SelectedExtras),
        typeof(List<KioskExtra>),
        typeof(KioskExtrasComponent),
        null,
        BindingMode.TwoWay
    );

    public KioskExtrasComponent() {
        this.InitializeComponent();
        // Only the inner grid binds to this component, so bindings set on the component itself,
        // such as Product, still resolve against the host's BindingContext.
        rootGrid.BindingContext = this;
    }

    protected override void OnBindingContextChanged() {
        base.OnBindingContextChanged();
    }

    public ProductModel Product {
        get => (ProductModel)GetValue(ProductProperty);
        set {
            // When the property changes, productChanged assigns the new value back through this
            // setter; the getter already returns that value, so this guard stops it there.
            if (Equals(Product, value))
                return;
            SetValue(ProductProperty, value);
            OnPropertyChanged();
        }
    }


    public KioskService KioskService {
        get => (KioskService)GetValue(KioskServiceProperty);
        set {
            if (Equals(KioskService, value))
                return;
            SetValue(KioskServiceProperty, value);
            OnPropertyChanged();
        }
    }

    public List<KioskExtra>
        SelectedExtras {
        get => (List<KioskExtra>)GetValue(SelectedExtrasProperty);
        set {
            if (Equals(SelectedExtras, value))
                return;
            SetValue(SelectedExtrasProperty, value);
            // Bindings re-read the command getter, which builds a new Command on each read.
            OnPropertyChanged("ExtraCheckCommand");
            OnPropertyChanged();
        }
    }

    List<KioskExtraGroup>? extras;

    public List<KioskExtraGroup>? Extras {
        get => extras;
        set {
            if (Equals(extras, value))
                return;
            extras = value;
            OnPropertyChanged();
        }
    }


    async Task LoadExtrasForProductAsync() {
        if (KioskService == null || Product == null)
            return;

        // This local shadows the field; the result is published through the Extras property below.
        var extras = await KioskService.GetAllExtrasForItem(Product);
        if (extras != null) {
            foreach (var ex in extras) {
                // Only default extras without a Modif value start ticked. Pre-ticked extras are
                // also added to SelectedExtras.
                if (ex.ChkDef && string.IsNullOrEmpty (ex.Modif)) {
                    ex.IsChecked = true;
                    if (SelectedExtras == null)
                        SelectedExtras = new List<KioskExtra>();
                    // Contains skips extras already in the list, so reloading does not add them a
                    // second time.
                    if (!SelectedExtras.Contains(ex)) {
                        ex.Qnt = 1;
                        SelectedExtras.Add(ex);
                    }
                }
            }
            // The list is changed in place, so SetValue never runs and the change must be raised
            // by hand.
            OnPropertyChanged(nameof(SelectedExtras));

            // LINQ GroupBy keeps the order in which keys first appear, so sorting by Required
            // first (true, then false, then null) puts groups with required extras at the top. For
            // example, with a non-required category A and a required category B, B comes first.
            var groups = extras
                .OrderByDescending(x => x.Category?.Required)
                .GroupBy(x => x.ExtraCategName)
                .Select(
                    x => new KioskExtraGroup(x.Key, x
                    ));
            Extras = groups.ToList();
        }
    }

    public ICommand ExtraCheckCommand {
        get =>
            new Command(
                o => {
                    if (o is KioskExtra extra) {
                        // Ensure SelectedExtras is always initialized
                        if (SelectedExtras == null)
                            SelectedExtras = new List<KioskExtra>();

                        if (extra.IsChecked) {
                            // Quantity restarts at 1 every time an extra is ticked.
                            extra.Qnt = 1;
                            SelectedExtras.Add(extra);
                        }
                        else {
                            SelectedExtras.Remove(extra);
                        }
                        OnPropertyChanged(nameof(SelectedExtras));
                    }
                }
            );
    }


    /// <summary>
    /// The bindable property system calls this after Product changes, and then extras reload for
    /// the new product.
    /// </summary>
    static async void productChanged(
        BindableObject bindable,
        object oldValue,
        object newValue
    ) {
        if (bindable is KioskExtrasComponent component) {
            component.Product = (ProductModel)newValue;
            await component.LoadExtrasForProductAsync();
        }
    }

    /// <summary>
    /// Same as productChanged; the load returns early until a Product is also set.
    /// </summary>
    static async void KioskServiceChanged(
        BindableObject bindable,
        object oldValue,
        object newValue
    ) {
        if (bindable is KioskExtrasComponent component) {
            component.KioskService = (KioskService)newValue;
            await component.LoadExtrasForProductAsync();
        }
    }
}
