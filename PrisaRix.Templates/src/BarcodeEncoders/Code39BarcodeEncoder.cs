namespace PrisaRix.Templates.BarcodeEncoders;

public class Code39BarcodeEncoder
{
	/// <summary>
	/// Returns one character per module, '1' a bar and '0' a space (the EAN13BarcodeGenerator format), start and stop
	/// characters included. The modules come from ZXing's Code 39 writer.
	/// </summary>
	public static string EncodeToCode39Pattern(string content)
	{
		return string.Concat(new ZXing.OneD.Code39Writer().encode(content).Select(bar => bar ? '1' : '0'));
	}
}
