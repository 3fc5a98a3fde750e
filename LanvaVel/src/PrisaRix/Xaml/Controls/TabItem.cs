/*
 * Describes one tab as a bindable object with a title, an icon name, a DataTemplate for its body
 * and a selection flag. ContentProperty makes a XAML child element fill Content. Each setter
 * returns early on an equal value, otherwise calls SetValue and raises PropertyChanged for the CLR
 * property.
 */
namespace PrisaRix.Xaml.Controls;

[ContentProperty(nameof(Content))]
public class TabItem : BindableObject
{
	public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TabItem));
	public string Title
	{
		get { return (string)GetValue(TitleProperty); }
		set
		{
			// Ordinal comparison, so a change that differs only in letter case still counts as a
			// change.
			if (string.Equals(Title, value, StringComparison.Ordinal))
                return;
            SetValue(TitleProperty, value);
			OnPropertyChanged();
		}
	}

    public static BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(TabItem));
    public string Icon
    {
        get { return (string)GetValue(IconProperty); }
        set
        {
            if (string.Equals(Icon, value, StringComparison.Ordinal))
                return;
            SetValue(IconProperty, value);
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Plain public field rather than a bindable property, so assigning it raises no change
    /// notification.
    /// </summary>
    public View view;
    /// <summary>
    /// OneTime default means a binding on Content is read once and later source changes are
    /// ignored.
    /// </summary>
    public static BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(DataTemplate), typeof(TabItem), defaultBindingMode: BindingMode.OneTime);
	public DataTemplate Content
	{
		get { return (DataTemplate)GetValue(ContentProperty); }
		set
		{
			if (object.Equals(Content, value))
				return;
			SetValue(ContentProperty, value);
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// OneWayToSource default means a binding pushes this tab's IsSelected out to the source rather
	/// than reading the value in.
	/// </summary>
	public static BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabItem), defaultBindingMode: BindingMode.OneWayToSource);
	public bool IsSelected
	{
		get { return (bool)GetValue(IsSelectedProperty); }
		set
		{
			if (IsSelected == value)
				return;
			SetValue(IsSelectedProperty, value);
			OnPropertyChanged();
		}
	}

}
