/*
 * Button whose image is an icon-font glyph: any change of Icon or IconColor rebuilds a FontAwesome
 * FontImageSource from the hex code, that colour and the button's current FontSize.
 */
namespace PrisaRix.Xaml.Controls;

/// <summary>
/// A button with an icon-font glyph beside its text. Icon is the glyph's code in hex ("f002").
/// </summary>
public class IconTextButton : Button
{
	public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconTextButton), null, propertyChanged: IconChanged);
	public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconTextButton), null, propertyChanged: IconChanged);

	public string Icon
	{
		get => (string)GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}

	public Color IconColor
	{
		get => (Color)GetValue(IconColorProperty);
		set => SetValue(IconColorProperty, value);
	}

	static void IconChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var button = (IconTextButton)bindable;
		// Empty or non-hex text, such as "0xf002" with its prefix, clears the image; "f002" gives
		// code 0xF002.
		if (string.IsNullOrEmpty(button.Icon) || !int.TryParse(button.Icon, System.Globalization.NumberStyles.HexNumber, null, out int code))
		{
			button.ImageSource = null;
			return;
		}
		// Size is copied now, so changing FontSize alone later does not resize the glyph.
		button.ImageSource = new FontImageSource
		{
			FontFamily = "FontAwesome",
			Glyph = char.ConvertFromUtf32(code),
			Color = button.IconColor,
			Size = button.FontSize,
		};
	}
}
