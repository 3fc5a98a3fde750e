/*
 * Drives a screen where the user picks extras for one item being edited, with modifier words,
 * quantities and custom entries. ShowExtrasAsync resets the page and sets EditingItem. It then
 * loads the extras of the item's category and product from the storage service, merges in the
 * extras already on the item, and publishes the list with a category bar built from it. The
 * modifier toggle commands collect localized words in a shared pending list, which Extra,
 * PlusExtra and AddCustomExtra_OK apply to the next extra touched and then empty.
 * EditingItem.Extras is changed in place, and EditingItem must be set before ExtraCateg runs,
 * since loading dereferences it.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Models;
using LanvaVel.Services;
using LanvaVel.ViewModels;
using FenteTia.Models;

namespace LanvaVel.PageModels;

public partial class ExtrasPageModel : FreshBasePageModel
{
    /// <summary>
    /// Source of the category and product records that GetAllExtrasForItem reads extras from;
    /// assigned in the constructor after ResetState, which does not use it.
    /// </summary>
    private readonly IDataStorageService dataStorageService;
    /// <summary>
    /// Each update in this class assigns a new list rather than editing this one, so the setter's
    /// reference check lets the change notification through.
    /// </summary>
    private List<ExtraViewModel> currentExtras;

    /// <summary>
    /// Category bar entries; with two or more categories, index 0 is the "all" entry with Id -1,
    /// which ExtraCateg relies on.
    /// </summary>
    private List<ExtraCategoryVM> extraCategs;
    private ExtraCategoryVM selectedExtraCateg;
    /// <summary>
    /// Localized modifier words waiting to be applied to the next extra ticked or added; the toggle
    /// commands add and remove them.
    /// </summary>
    private List<string> selectedModifiers;

    private bool isAddItemButtonVisible;
    private bool withModifierIsChecked;
    private bool withoutModifierIsChecked;
    private bool muchModifierIsChecked;
    private bool littleModifierIsChecked;
    private bool onlyModifierIsChecked;
    private bool noPriceModifierIsChecked;
    /// <summary>
    /// Item whose Extras list this page edits directly; extras are added to and removed from that
    /// list as they are ticked and unticked.
    /// </summary>
    private IExtraItemViewModel editingItem;
    private bool isExtrasGroupVisible;
    private bool isNewModifierVisible;

    public List<ExtraViewModel> CurrentExtras
    {
        get => currentExtras;
        set
        {
            if (Equals(currentExtras, value)) return;
            currentExtras = value;
            RaisePropertyChanged(nameof(AddCustomExtra_OKCommand));
            RaisePropertyChanged(nameof(CurrentExtras));
        }
    }

    public List<ExtraCategoryVM> ExtraCategs
    {
        get => extraCategs;
        set
        {
            if (Equals(extraCategs, value)) return;
            extraCategs = value;
            RaisePropertyChanged(nameof(ExtraCategs));
        }
    }

    public ExtraCategoryVM SelectedExtraCateg
    {
        get => selectedExtraCateg;
        set
        {
            if (Equals(selectedExtraCateg, value)) return;
            selectedExtraCateg = value;
            RaisePropertyChanged(nameof(SelectedExtraCateg));
        }
    }

    /// <summary>
    /// Private wrapper over selectedModifiers. Add, Remove and Clear on the list bypass this
    /// setter, so its notifications are raised only by the assignment in the constructor.
    /// </summary>
    private List<string> selectedModifier
    {
        get => selectedModifiers;
        set
        {
            if (Equals(selectedModifiers, value)) return;
            selectedModifiers = value;
            RaisePropertyChanged(nameof(WithModifierCommand));
            RaisePropertyChanged(nameof(WithoutModifierCommand));
            RaisePropertyChanged(nameof(MuchModifierCommand));
            RaisePropertyChanged(nameof(LittleModifierCommand));
            RaisePropertyChanged(nameof(OnlyModifierCommand));
            RaisePropertyChanged(nameof(ExtraCommand));
            RaisePropertyChanged(nameof(PlusExtraCommand));
            RaisePropertyChanged(nameof(AddCustomExtra_OKCommand));
            RaisePropertyChanged(nameof(selectedModifier));
        }
    }

    public bool IsAddItemButtonVisible
    {
        get => isAddItemButtonVisible;
        set
        {
            if (isAddItemButtonVisible == value) return;
            isAddItemButtonVisible = value;
            RaisePropertyChanged(nameof(IsAddItemButtonVisible));
        }
    }

    public bool WithModifierIsChecked
    {
        get => withModifierIsChecked;
        set
        {
            if (withModifierIsChecked == value) return;
            withModifierIsChecked = value;
            RaisePropertyChanged(nameof(WithModifierCommand));
            RaisePropertyChanged(nameof(WithModifierIsChecked));
        }
    }

    public bool WithoutModifierIsChecked
    {
        get => withoutModifierIsChecked;
        set
        {
            if (withoutModifierIsChecked == value) return;
            withoutModifierIsChecked = value;
            RaisePropertyChanged(nameof(WithoutModifierCommand));
            // Ticking "without" changes how Extra prices the next extra, so the commands bound to
            // extras are re-announced along with the flag.
            RaisePropertyChanged(nameof(ExtraCommand));
            RaisePropertyChanged(nameof(PlusExtraCommand));
            RaisePropertyChanged(nameof(WithoutModifierIsChecked));
        }
    }

    public bool MuchModifierIsChecked
    {
        get => muchModifierIsChecked;
        set
        {
            if (muchModifierIsChecked == value) return;
            muchModifierIsChecked = value;
            RaisePropertyChanged(nameof(MuchModifierCommand));
            RaisePropertyChanged(nameof(MuchModifierIsChecked));
        }
    }

    public bool LittleModifierIsChecked
    {
        get => littleModifierIsChecked;
        set
        {
            if (littleModifierIsChecked == value) return;
            littleModifierIsChecked = value;
            RaisePropertyChanged(nameof(LittleModifierCommand));
            RaisePropertyChanged(nameof(LittleModifierIsChecked));
        }
    }

    public bool OnlyModifierIsChecked
    {
        get => onlyModifierIsChecked;
        set
        {
            if (onlyModifierIsChecked == value) return;
            onlyModifierIsChecked = value;
            RaisePropertyChanged(nameof(OnlyModifierCommand));
            RaisePropertyChanged(nameof(OnlyModifierIsChecked));
        }
    }

    public bool NoPriceModifierIsChecked
    {
        get => noPriceModifierIsChecked;
        set
        {
            if (noPriceModifierIsChecked == value) return;
            noPriceModifierIsChecked = value;
            RaisePropertyChanged(nameof(NoPriceModifierCommand));
            RaisePropertyChanged(nameof(ExtraCommand));
            RaisePropertyChanged(nameof(PlusExtraCommand));
            RaisePropertyChanged(nameof(NoPriceModifierIsChecked));
        }
    }

    public IExtraItemViewModel EditingItem
    {
        get => editingItem;
        set
        {
            if (Equals(editingItem, value)) return;
            editingItem = value;
            RaisePropertyChanged(nameof(ExtraCommand));
            RaisePropertyChanged(nameof(PlusExtraCommand));
            RaisePropertyChanged(nameof(AddCustomExtra_OKCommand));
            RaisePropertyChanged(nameof(EditingItem));
        }
    }

    public bool IsExtrasGroupVisible
    {
        get => isExtrasGroupVisible;
        set
        {
            if (isExtrasGroupVisible == value) return;
            isExtrasGroupVisible = value;
            RaisePropertyChanged(nameof(IsExtrasGroupVisible));
        }
    }

    public bool IsNewModifierVisible
    {
        get => isNewModifierVisible;
        set
        {
            if (isNewModifierVisible == value) return;
            isNewModifierVisible = value;
            RaisePropertyChanged(nameof(IsNewModifierVisible));
        }
    }

    public ExtrasPageModel(IDataStorageService dataStorageService)
    {
        selectedModifier = new List<string>();
        CurrentExtras = new List<ExtraViewModel>();
        // Assigned before ResetState, which calls Clear on this list and so needs it to be
        // non-null.
        ExtraCategs = new List<ExtraCategoryVM>();

        ResetState();
        this.dataStorageService = dataStorageService;
    }

    /// <summary>
    /// Returns the page to an empty start: no item, no category filter, all modifier flags off and
    /// an empty category bar. The pending word list is not emptied here. The category list is
    /// cleared in place, so its setter raises no notification.
    /// </summary>
    public void ResetState()
    {
        EditingItem = null;
        SelectedExtraCateg = null;
        ClearModifiers();
        ExtraCategs.Clear();
    }

    public void ClearModifiers()
    {
        WithModifierIsChecked = false;
        WithoutModifierIsChecked = false;
        MuchModifierIsChecked = false;
        LittleModifierIsChecked = false;
        OnlyModifierIsChecked = false;
        NoPriceModifierIsChecked = false;
    }

    /// <summary>
    /// Any exception is caught and dropped, so a failed load leaves the page as it was when the
    /// throw happened, at least reset.
    /// </summary>
    public async Task ShowExtrasAsync(IExtraItemViewModel editingItem)
    {
        try
        {
            ResetState();

            EditingItem = editingItem;

            // Needs EditingItem set on the line above, since the loader takes the product id from
            // EditingItem and the category id from the argument.
            var allExtras = await GetAllExtrasForItem(editingItem);

            // ResetState clears SelectedExtraCateg, so reopening the page starts with no
            // category filter and the category bar is built from the full list.
            if (SelectedExtraCateg is not null)
                allExtras = allExtras.Where(x => x.ExtraCategId == SelectedExtraCateg.Id).ToList();

            SetExtrasSyntages(allExtras);

            // Copying into a new list gives the setter a new reference, so the view is told to
            // refresh.
            CurrentExtras = new List<ExtraViewModel>(allExtras);
            // Must follow the assignment above, because the category bar is built from
            // CurrentExtras.
            SetExtrasCategories();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Each modifier toggle keeps its flag and the pending word list in step: if the flag is on,
    /// its localized word is removed, otherwise added, then the flag flips. Tapping With then Much
    /// leaves both words pending, in that order. This property builds a new Command on each read.
    /// </summary>
    public ICommand WithModifierCommand =>
        new Command(o =>
        {
            if (WithModifierIsChecked)
                selectedModifier.Remove(L10n.Localize("With")); // {LocAdd:With}
            else
                selectedModifier.Add(L10n.Localize("With")); // {LocAdd:With}

            WithModifierIsChecked = !WithModifierIsChecked;
        });

    public ICommand WithoutModifierCommand =>
        new Command(o =>
        {
            if (WithoutModifierIsChecked)
                selectedModifier.Remove(L10n.Localize("Without")); // {LocAdd:Without}
            else
                selectedModifier.Add(L10n.Localize("Without")); // {LocAdd:Without}

            WithoutModifierIsChecked = !WithoutModifierIsChecked;
        });

    public ICommand MuchModifierCommand =>
        new Command(o =>
        {
            if (MuchModifierIsChecked)
                selectedModifier.Remove(L10n.Localize("Mutch")); // {LocAdd:Mutch}
            else
                selectedModifier.Add(L10n.Localize("Mutch")); // {LocAdd:Mutch}

            MuchModifierIsChecked = !MuchModifierIsChecked;
        });

    public ICommand LittleModifierCommand =>
        new Command(o =>
        {
            if (LittleModifierIsChecked)
                selectedModifier.Remove(L10n.Localize("Little")); // {LocAdd:Little}
            else
                selectedModifier.Add(L10n.Localize("Little")); // {LocAdd:Little}

            LittleModifierIsChecked = !LittleModifierIsChecked;
        });

    public ICommand OnlyModifierCommand =>
        new Command(o =>
        {
            if (OnlyModifierIsChecked)
                selectedModifier.Remove(L10n.Localize("Only")); // {LocAdd:Only}
            else
                selectedModifier.Add(L10n.Localize("Only")); // {LocAdd:Only}
            OnlyModifierIsChecked = !OnlyModifierIsChecked;
        });

    public ICommand NoPriceModifierCommand =>
        new Command(o =>
        {
            // Adds no word to the pending list; only the flag is read, by Extra, which zeroes the
            // price of the next extra ticked.
            NoPriceModifierIsChecked = !NoPriceModifierIsChecked;
        });

    /// <summary>
    /// Opens the popup for typing a custom extra; its ExecutedCommand wraps AddCustomExtra_OK, so
    /// confirming the popup adds the typed text as a new extra.
    /// </summary>
    [RelayCommand]
    public async Task NewModifierAsync()
    {
        await this.PushPageModel<PopUpPageModel>(new PopUpModel
        {
            TitlePage = L10n.Localize("AddNewExtra"), typeKeyboard = PopUpModel.InputType.Text,
            ExecutedCommand = new RelayCommand<PopUpModel>(AddCustomExtra_OK),
            ObjectType = PopUpModel.InputType.Text
        }, true);
    }

    /// <summary>
    /// Handles a tap on an extra in one of three ways. An unticked extra is ticked with the pending
    /// modifiers and added to the item. A ticked default extra (ChkDef) stays ticked and has its
    /// modifiers replaced. Any other ticked extra is unticked, removed from the item and has its
    /// price restored. A null argument does nothing.
    /// </summary>
    [RelayCommand]
    public void Extra(ExtraViewModel extra)
    {
        if (extra == null)
            return;

        if (!extra.IsChecked)
        {
            // Inside this branch IsChecked is false, so a default extra has its modifiers reset
            // before the pending ones are added.
            if (extra.ChkDef && !extra.IsChecked) extra.ResetModifiers();

            if (selectedModifier.Count > 0)
                foreach (var item in selectedModifier)
                    extra.AddModifier(item);

            // Any newly ticked extra starts at a quantity of 1, and each PlusExtra tap adds 1, so
            // three taps after the first tick give 4.
            extra.Qnt = 1;
            extra.IsChecked = true;
            // "Free of charge" and "without" both zero the unit price of the extra being ticked.
            // The price is set aside and put back when the extra is unticked.
            if (NoPriceModifierIsChecked || WithoutModifierIsChecked) (extra.ZeroedPrice, extra.UPrice) = (extra.UPrice, decimal.Zero);
            // With no EditingItem the comparison is null == false, which is false, so nothing is
            // added; the Contains check stops the same instance being listed twice.
            if (EditingItem?.Extras.Contains(extra) == false) EditingItem?.Extras.Add(extra);
            // The pending words apply to this one extra only; clearing them and the flags readies
            // the toggles for the next tap.
            selectedModifier.Clear();
            ClearModifiers();
        }
        else if (extra.ChkDef)
        {
            // With nothing pending, taps on a ticked default extra alternate between plain and
            // "without": an empty Modif gets the "without" word, any other value is reset. A null
            // Modif gives null == 0, which is false, and takes the reset path.
            if (selectedModifier.Count == 0)
            {
                if (extra.Modif?.Length == 0)
                {
                    extra.ResetModifiers();
                    extra.Qnt = 1;
                    // With no modifier chosen, tapping an unmodified default extra records it as
                    // "without". It is added only if it is not already on the order.
                    extra.AddModifier(L10n.Localize("Without")); // {LocAdd:Without}
                    if (EditingItem?.Extras.Contains(extra) == false) EditingItem?.Extras.Add(extra);
                }
                else
                {
                    extra.ResetModifiers();
                    extra.Qnt = 1;
                }
            }
            else
            {
                // Pending modifiers replace whatever the default extra had, at quantity 1.
                extra.ResetModifiers();
                extra.Qnt = 1;
                foreach (var item in selectedModifier)
                    extra.AddModifier(item);
                selectedModifier.Clear();
                ClearModifiers();
                // This branch keeps the extra checked and puts it on
                // EditingItem.Extras with the chosen modifiers.
                extra.IsChecked = true;

                if (EditingItem?.Extras.Contains(extra) == false) EditingItem?.Extras.Add(extra);
            }
        }
        else
        {
            EditingItem?.Extras.Remove(extra);
            extra.Qnt = 0;
            extra.IsChecked = false;
            extra.ResetModifiers();
            // The price comes back only when ZeroedPrice holds a value, and ZeroedPrice is then
            // set back to null.
            if (extra.ZeroedPrice is decimal price) (extra.UPrice, extra.ZeroedPrice) = (price, null);
        }

        extra.OnPropertyChanged(nameof(extra.DescriptionWithQuantityAndPrice));
    }

    [RelayCommand]
    public void PlusExtra(ExtraViewModel extra)
    {
        // An unticked extra goes through Extra, so it is ticked at quantity 1 with the pending
        // modifiers and price rules; a ticked one only gains 1.
        if (!extra.IsChecked)
            ExtraCommand.Execute(extra);
        else
            extra.Qnt += 1;

        // Raises the quantity and each derived text so the list row shows the new count.
        extra.OnPropertyChanged(nameof(extra.DescriptionWithQuantityAndPrice));
        extra.OnPropertyChanged(nameof(extra.DescrWithQnt));
        extra.OnPropertyChanged(nameof(extra.DescrWithModifiers));
        extra.OnPropertyChanged(nameof(extra.Qnt));
    }


    /// <summary>
    /// Filters the shown extras by a bar category. Picking the first entry, or an id not in the
    /// bar, clears the filter: in the second case categ is null, so SelectedExtraCateg becomes null
    /// too. Extras are reloaded from storage and merged again each time, but the bar itself is not
    /// rebuilt.
    /// </summary>
    [RelayCommand]
    private async Task ExtraCateg(int extraCategoryId)
    {
        var categ = ExtraCategs.FirstOrDefault(x => x.Id == extraCategoryId);

        if (categ?.Id == ExtraCategs[0].Id)
            SelectedExtraCateg = null;
        else
            SelectedExtraCateg = categ;

        var allExtras = await GetAllExtrasForItem(EditingItem);
        SetExtrasSyntages(allExtras);

        // Filtering after the merge means extras already on the item stay in view only when they
        // match the chosen category.
        if (SelectedExtraCateg is not null)
            allExtras = allExtras.Where(x => x.ExtraCategId == SelectedExtraCateg.Id).ToList();

        CurrentExtras = allExtras;
    }
    
    /// <summary>
    /// Builds a ticked extra at quantity 1 from the typed text, applies and clears any pending
    /// modifiers, adds it to the item and the shown list, then hides the new-modifier panel. A null
    /// popup does nothing.
    /// </summary>
    [RelayCommand]
    private void AddCustomExtra_OK(PopUpModel popUp)
    {
        if(popUp is null) return;

        var extra = new ExtraViewModel
        {
            Descr = popUp.ObjectValue,
            Qnt = 1,
            IsChecked = true
        };
        extra.ResetModifiers();

        if (selectedModifier.Count > 0)
        {
            foreach (var item in selectedModifier)
                extra.AddModifier(item);
            selectedModifier.Clear();
            ClearModifiers();
        }

        // Added without a Contains check, since the instance was just created; with no EditingItem
        // it appears only in the shown list.
        EditingItem?.Extras.Add(extra);
        // This assigns a new list, so the CurrentExtras setter runs and a change notification is
        // raised for it.
        CurrentExtras = new List<ExtraViewModel>(CurrentExtras) { extra };

        IsNewModifierVisible = false;
    }

    /// <summary>
    /// Only hides the panel; pending modifiers stay selected.
    /// </summary>
    [RelayCommand]
    private void AddCustomExtra_Cancel()
    {
        IsNewModifierVisible = false;
    }

    /// <summary>
    /// Collects the extras offered for an item: the category's extras first, then the product's,
    /// mapped to view models, with no de-duplication.
    /// </summary>
    private async Task<List<ExtraViewModel>> GetAllExtrasForItem(IExtraItemViewModel editingItem)
    {
        // ShowExtrasAsync sets EditingItem to the argument before calling, and ExtraCateg passes
        // EditingItem itself, so both ids come from the same item.
        var productId = EditingItem.idAPOTH;

        var categoriesTask = dataStorageService.GetCategoryByIdAsync(editingItem.CategoryId);
        var productTask = dataStorageService.GetProductByIdAsync(productId);

        // Both lookups run at once; after WhenAll both tasks are complete, so reading Result does
        // not block.
        await Task.WhenAll(categoriesTask, productTask);

        var category = categoriesTask.Result;
        var product = productTask.Result;

        var theExtras = new List<ExtraViewModel>();

        // A null Extras array makes the comparison null > 0, which is false, so it is skipped.
        if (category.Extras?.Length > 0)
            theExtras.AddRange(Mapper.ExtrasToViewModel(category.Extras));

        if (product.Extras?.Length > 0)
            theExtras.AddRange(Mapper.ExtrasToViewModel(product.Extras));

        return theExtras;
    }

    /// <summary>
    /// Marks which offered extras are ticked and merges in the item's own extras, changing the
    /// given list in place.
    /// </summary>
    private void SetExtrasSyntages(List<ExtraViewModel> theExtras)
    {
        // An item with no extras yet gets every default extra ticked, and those with a non-empty
        // Modif are also put on the item; otherwise defaults are only ticked.
        if (EditingItem.Extras.Count == 0)
        {
            foreach (var extra in theExtras)
                if (extra.ChkDef)
                {
                    extra.IsChecked = true;
                    if (!string.IsNullOrEmpty(extra.Modif)) EditingItem?.Extras.Add(extra);
                }
        }
        else
        {
            foreach (var extra in theExtras)
                if (extra.ChkDef)
                    extra.IsChecked = true;
        }

        // Each extra already on the item replaces the loaded extra with the same Id, so its
        // quantity, modifiers and price carry over, and is ticked; one whose Id was not loaded is
        // appended. Example: loaded [A(1), B(2)] and item [B'(2), C] give [A, B', C].
        if (EditingItem.Extras is not null)
            foreach (var item in EditingItem?.Extras)
            {
                var theExtra = theExtras.Where(x => x.Id == item.Id).FirstOrDefault();
                var index = theExtras.IndexOf(theExtra);

                if (index > -1)
                {
                    if (item.ChkDef && !item.IsChecked)
                    {
                        item.IsChecked = true;
                    }
                    else
                    {
                        item.IsChecked = true;
                    }

                    theExtras[index] = item;
                }
                else
                {
                    item.IsChecked = true;
                    theExtras.Add(item);
                }
            }
    }

    /// <summary>
    /// Builds the category bar from the distinct non-null categories of CurrentExtras, ordered by
    /// Id. Example: categories 5 and 2 give [all, 2, 5].
    /// </summary>
    private void SetExtrasCategories()
    {
        var categs = Mapper.ExtrasCategoryToViewModel(CurrentExtras.Where(x => x.Category is not null).Select(x => x.Category).Distinct().OrderBy(o => o.Id).ToList());

        if (categs.Count > 1)
            categs.Insert(0, new ExtraCategoryVM
            {
                Descr =  L10n.Localize("all_items"), // {LocAdd:all_items}
                Id = -1
            });

        ExtraCategs = categs;
        // A count above 1 is reached only when the "all" entry was added, that is with at least
        // two real categories; with one or none the bar is hidden.
        if ((ExtraCategs.Count) > 1)
        {
            IsExtrasGroupVisible = true;
        }
        else
        {
            IsExtrasGroupVisible = false;
        }
    }
}
