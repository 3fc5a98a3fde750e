/*
 * Picks black or white text for a "#RRGGBB" background by computing relative luminance from the
 * sRGB-linearized channels with weights 0.2126, 0.7152 and 0.0722.
 */
namespace LanvaVel.Helpers;

static class ColorHelpers
{
	public static string GetTextColor(string backgroundHex)
	{
		// The string needs one leading character and then six hex digits; anything after them is
		// ignored.
		int backgroundR = int.Parse(backgroundHex[1..3], System.Globalization.NumberStyles.HexNumber);
		int backgroundG = int.Parse(backgroundHex.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
		int backgroundB = int.Parse(backgroundHex.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);

		// For #808080, each channel is 128/255 ≈ 0.502, which linearizes to ≈ 0.216, so the
		// luminance of 0.216 is above 0.179 and black is returned.
		if (CalculateLuminance(backgroundR, backgroundG, backgroundB) > 0.179)
		{
			return "#000000";
		}
		else
		{
			return "#FFFFFF";
		}
	}

	public static double CalculateLuminance(int r, int g, int b)
	{
		double computedR = ToLinear(r);
		double computedG = ToLinear(g);
		double computedB = ToLinear(b);

		return 0.2126 * computedR + 0.7152 * computedG + 0.0722 * computedB;
	}

	public static double ToLinear(int colorComponent)
	{
		double c = colorComponent / 255.0;
		if (c <= 0.04045)
		{
			return c / 12.92;
		}
		else
		{
			return Math.Pow((c + 0.055) / 1.055, 2.4);
		}
	}
}
