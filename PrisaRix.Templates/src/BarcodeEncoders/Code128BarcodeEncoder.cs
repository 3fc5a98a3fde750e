namespace PrisaRix.Templates.BarcodeEncoders;

public class Code128BarcodeEncoder
{
	/// <summary>
	/// Returns one character per module, '1' a bar and '0' a space (the EAN13BarcodeGenerator format), start, checksum
	/// and stop characters included. The modules come from ZXing's Code 128 writer.
	/// </summary>
	public static string EncodeToCode128Pattern(string content)
	{
		return string.Concat(new ZXing.OneD.Code128Writer().encode(content).Select(bar => bar ? '1' : '0'));
	}
}
