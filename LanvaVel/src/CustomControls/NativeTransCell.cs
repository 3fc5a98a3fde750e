/*
 * Declares a list cell that holds item data and actions as bindable properties, all two-way by
 * default: two strings, two decimals, a short, three flags and three commands. Every CLR setter
 * follows the same pattern: it returns early on an equal value, and otherwise it stores the value
 * and raises a change notification. The class adds no layout, change callbacks or behavior of its
 * own.
 */
using System.Windows.Input;

namespace LanvaVel.CustomControls;

public class NativeTransCell: ViewCell
{
  #region Public Bindable Properies
  /// <summary>
  /// The empty-string default means an unbound cell reads blank text rather than null.
  /// </summary>
  public static readonly BindableProperty PerigProperty = BindableProperty.Create(nameof(Perig), typeof(string), typeof(NativeTransCell), "", defaultBindingMode:BindingMode.TwoWay);
  public string Perig
  {
    get => (string)GetValue(PerigProperty);
    set
    {
      // The comparison is ordinal, so values that differ only in letter case count as a change and
      // are stored.
      if (string.Equals(Perig,value, StringComparison.Ordinal))
        return;
      SetValue(PerigProperty, value);
      OnPropertyChanged(nameof(Perig));
    }
  }

  public static readonly BindableProperty IdiotsProperty = BindableProperty.Create(nameof(Idiots), typeof(string), typeof(NativeTransCell), "", defaultBindingMode: BindingMode.TwoWay);
  public string Idiots
  {
    get => (string)GetValue(IdiotsProperty);
    set
    {
      if (string.Equals(Idiots, value, StringComparison.Ordinal))
        return;
      SetValue(IdiotsProperty, value);
      OnPropertyChanged(nameof(Idiots));
    }
  }

  /// <summary>
  /// Qnt defaults to one while Axia defaults to zero, so a cell with neither property bound reads
  /// Qnt as 1 and Axia as 0.
  /// </summary>
  public static readonly BindableProperty QntProperty = BindableProperty.Create(nameof(Qnt), typeof(decimal), typeof(NativeTransCell), decimal.One, defaultBindingMode: BindingMode.TwoWay);
  public decimal Qnt
  {
    get => (decimal)GetValue(QntProperty);
    set
    {
      // decimal.Equals compares numeric value and ignores scale, so assigning 1.00m over 1.0m
      // counts as equal and the new scale is not stored.
      if (decimal.Equals(Qnt, value))
        return;
      SetValue(QntProperty, value);
      OnPropertyChanged(nameof(Qnt));
    }
  }

  /// <summary>
  /// The default is cast to short because BindableProperty.Create rejects a default value whose
  /// type does not match the declared return type, and a bare 0 would be an int.
  /// </summary>
  public static readonly BindableProperty PareaProperty = BindableProperty.Create(nameof(Parea), typeof(short), typeof(NativeTransCell), (short)0, defaultBindingMode: BindingMode.TwoWay);
  public short Parea
  {
    get => (short)GetValue(PareaProperty);
    set
    {
      if (Parea == value)
        return;
      SetValue(PareaProperty, value);
      OnPropertyChanged(nameof(Parea));
    }
  }

  public static readonly BindableProperty AxiaProperty = BindableProperty.Create(nameof(Axia), typeof(decimal), typeof(NativeTransCell), decimal.Zero , defaultBindingMode: BindingMode.TwoWay);
  public decimal Axia
  {
    get => (decimal)GetValue(AxiaProperty);
    set
    {
      if (decimal.Equals(Axia, value))
        return;
      SetValue(AxiaProperty, value);
      OnPropertyChanged(nameof(Axia));
    }
  }

  public static readonly BindableProperty IsEksoflimenoProperty = BindableProperty.Create(nameof(IsEksoflimeno), typeof(bool), typeof(NativeTransCell), false, defaultBindingMode: BindingMode.TwoWay);
  public bool IsEksoflimeno
  {
    get => (bool)GetValue(IsEksoflimenoProperty);
    set
    {
      if (IsEksoflimeno == value)
        return;
      SetValue(IsEksoflimenoProperty, value);
      OnPropertyChanged(nameof(IsEksoflimeno));
    }
  }
 
  public static readonly BindableProperty IsReceiptedProperty = BindableProperty.Create(nameof(IsReceipted), typeof(bool), typeof(NativeTransCell), false, defaultBindingMode: BindingMode.TwoWay);
  public bool IsReceipted
  {
    get => (bool)GetValue(IsReceiptedProperty);
    set
    {
      if (IsReceipted == value)
        return;
      SetValue(IsReceiptedProperty, value);
      OnPropertyChanged(nameof(IsReceipted));
    }
  }

  /// <summary>
  /// IsSelected is an ordinary bindable flag; nothing in this class links it to the list's own
  /// selection state.
  /// </summary>
  public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(NativeTransCell), false, defaultBindingMode: BindingMode.TwoWay);
  public bool IsSelected
  {
    get => (bool)GetValue(IsSelectedProperty);
    set
    {
      if (IsSelected == value)
        return;
      SetValue(IsSelectedProperty, value);
      OnPropertyChanged(nameof(IsSelected));
    }
  }

  /// <summary>
  /// The three command properties default to null, so code that reads them must allow for a cell
  /// whose commands were never bound.
  /// </summary>
  public static readonly BindableProperty PosotCommandProperty = BindableProperty.Create(nameof(PosotCommand), typeof(ICommand), typeof(NativeTransCell), null, defaultBindingMode: BindingMode.TwoWay);
  public ICommand PosotCommand
  {
    get => (ICommand)GetValue(PosotCommandProperty);
    set
    {
      // object.Equals compares references for command types that do not override it, so a new
      // instance with the same behavior still counts as a change.
      if (Equals(PosotCommand, value))
        return;
      SetValue(PosotCommandProperty, value);
      OnPropertyChanged(nameof(PosotCommand));
    }
  }

  public static readonly BindableProperty PareaCommandProperty = BindableProperty.Create(nameof(PareaCommand), typeof(ICommand), typeof(NativeTransCell), null, defaultBindingMode: BindingMode.TwoWay);
  public ICommand PareaCommand
  {
    get => (ICommand)GetValue(PareaCommandProperty);
    set
    {
      if (Equals(PareaCommand, value))
        return;
      SetValue(PareaCommandProperty, value);
      OnPropertyChanged(nameof(PareaCommand));
    }
  }

  public static readonly BindableProperty PriceCommandProperty = BindableProperty.Create(nameof(PriceCommand), typeof(ICommand), typeof(NativeTransCell), null, defaultBindingMode: BindingMode.TwoWay);
  public ICommand PriceCommand
  {
    get => (ICommand)GetValue(PriceCommandProperty);
    set
    {
      if (Equals(PriceCommand, value))
        return;
      SetValue(PriceCommandProperty, value);
      OnPropertyChanged(nameof(PriceCommand));
    }
  }
  #endregion
}
