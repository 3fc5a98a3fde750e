// Ignore Spelling: Qnt

using System.ComponentModel;
using Microsoft.Maui.Graphics;
using FenteTia.Models;

namespace LanvaVel.ViewModels;

/// <summary>
/// Represents a 'noty' for a product
/// </summary>
public class ExtraViewModel : ExtraModel, INotifyPropertyChanged, IEquatable<ExtraViewModel>
{
    private bool _isChecked;

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            // Returning on an unchanged value keeps bindings from getting repeated notifications
            // and leaves Qnt alone.
            if (_isChecked == value)
                return;
            _isChecked = value;
            // Background is computed from IsChecked, so its change is raised here too.
            OnPropertyChanged(nameof(Background));
            OnPropertyChanged(nameof(IsChecked));

            //Set quantity
            if (value == true && Qnt == 0)
                Qnt = 1;
            else if (value == false)
                Qnt = 0;
        }
    }

    public Color Background
    {
        get
        {
            if (IsChecked)
                return Colors.Green;
            else
                return Colors.Gray;
        }
        // Stores nothing and only raises a notification when the given color differs from the
        // computed one.
        internal set
        {
            if (Equals(Background, value))
                return;

            OnPropertyChanged(nameof(Background));
        }
    }

    public string OptionalUnitPriceView
    {
        get
        {
            // Zero or negative prices give an empty string, so unpriced extras show no price.
            return UPrice > 0 ? UPrice.ToString("C2") : string.Empty;
        }
    }

    public void AddModifier(string sModifier)
    {
        // Modifiers build up with spaces between them: adding "a" then "b" gives "a b". A null or
        // empty Modif starts over with the new one.
        if (Modif?.Length > 0)
            Modif = $"{Modif} {sModifier}";
        else
            Modif = sModifier;
    }

    public void ResetModifiers()
    {
        Modif = string.Empty;
    }

    public bool HasPrice => UPrice > 0 ? true : false;

    /// <summary>
    /// The unit price that "free of charge" or "without" zeroed, until the extra is unticked.
    /// </summary>
    internal decimal? ZeroedPrice;

    public string DescriptionWithQuantityAndPrice
    {
        get => $"{DescrWithQnt}  {OptionalUnitPriceView:C2}";
    }

    public bool Equals(ExtraViewModel? other)
    {
        // Compares six data fields by value; IsChecked and ZeroedPrice are not part of equality.
        return other is not null
            && Id == other.Id && Modif == other.Modif && Qnt == other.Qnt
            && UPrice == other.UPrice && IngredId == other.IngredId
            && Descr == other.Descr;
    }
}
