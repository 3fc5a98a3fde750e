namespace PrisaRix.Templates;
/// <summary>
/// Drawing surface for templates; every drawing call must honour PreRendering and only measure
/// while it is true.
/// </summary>
public interface IGraphics
{
	/// <summary>
	/// Used to specify if the calculations performed by the system should be executed or if it is just for
	/// precalculating required values.
	/// <remeber>IMPORTANT!!! Any call implemented on this library must check this value to determine if it should be executed or not.</remeber>
	/// </summary>
	bool PreRendering { get; set; }

	/// <summary>Draws a string.</summary>
	/// <param name="text">The text to be rendered.</param>
	/// <param name="font">The font to be used</param>
	/// <param name="color">The color of the text encoded as a string. It could be an HTML color (#FF00FF) or an named color (red, blue)</param>
	/// <param name="rectangle">The REctanlge where the text should be rendered</param>
	/// <param name="horizontalTextAlignment">How should the text be aligned horizontally</param>
	/// <param name="verticalTextAlignment">How should the text be alinged vertically</param>
	/// <param name="wrapMode">If the text should be split and wrapped into multiple rows or if one line should be rendered only.</param>
	/// <returns>The total area used by the text</returns>
	NSize DrawString(string text, NFont font, string color, NRectangle rectangle, HorizontalTextAlignment horizontalTextAlignment, VerticalTextAlignment verticalTextAlignment, WrapMode wrapMode);

	/// <summary>Draws a string.</summary>
	/// <param name="text">The text to be rendered.</param>
	/// <param name="font">The font to be used</param>
	/// <param name="color">The color of the text encoded as a string. It could be an HTML color (#FF00FF) or an named color (red, blue)</param>
	/// <param name="x">Horizontal coordinate to be used.</param>
	/// <param name="y">Vertical coordinate to be used.</param>
	/// <param name="maxWidth">Maximum width available for rendering the text</param>
	/// <param name="horizontalTextAlignment">How should the text be aligned horizontally</param>
	/// <param name="verticalTextAlignment">How should the text be alinged vertically</param>
	/// <returns>The total area used by the text</returns>
	NSize DrawString(string text, NFont font, string color, float x, float y, float maxWidth, HorizontalTextAlignment horizontalTextAlignment, VerticalTextAlignment verticalTextAlignment);
	/// <summary>
	/// Draws a rectangle in a specific location
	/// </summary>
	/// <param name="rectangle">The rectangle to be drawed</param>
	/// <param name="borderColor">The border color, a rectange has 4 black sides</param>
	/// <param name="borderThickness">The size of the pen that should be applied to the border</param>
	/// <param name="fillColor">The interior area of the rectangle could have a color too.</param>
	/// <param name="useScale">A border linie of 0.33f need to be draw as a rectangle and not as a line, set this para</param>
	void DrawRectangle(NRectangle rectangle, string borderColor, float borderThickness, string fillColor = null, bool useScale = false);

	/// <summary>
	/// Draws a line from {x1,y1} to {x2,y2}.
	/// </summary>
	/// <param name="x1">initial X coordinate.</param>
	/// <param name="y1">initial Y coordinate.</param>
	/// <param name="x2">End X coordinate.</param>
	/// <param name="y2">End Y coordinate.</param>
	/// <param name="color">Color of the line encoded as a string.</param>
	/// <param name="thickness">Thickness of the line</param>
	void DrawLine(float x1, float y1, float x2, float y2, string color, float thickness);
	/// <summary>
	/// Draws an image in a specific rectangle.
	/// </summary>
	/// <param name="image">The array of bytes containg the image content.</param>
	/// <param name="rectangle">The region where the image should be drawed.</param>
	/// <param name="imageScaling">How the image should be drawed, it could be Keep Ratio, Fit, or Original size.</param>
	/// <param name="verticalAlignment">Vertical alignment within the region.</param>
	/// <param name="horizontalAlignment">Horizontal aligment within the region.</param>
	/// <param name="opacity">The level of opacity that the image should be drawed, 1.0f = 100% opacity, 0.5f = 50% </param>
	void DrawImage(byte[] image, NRectangle rectangle, ImageScaling imageScaling, VerticalTextAlignment verticalAlignment, HorizontalTextAlignment horizontalAlignment, float opacity);

	/// <summary>
	/// Draws a barcode in the specified location.
	/// </summary>
	/// <param name="rectangle">The region where the barcode should be drawed.</param>
	/// <param name="barcodeType">The barcode encoding to be used</param>
	/// <param name="verticalAlignment">Vertical alignment within the region.</param>
	/// <param name="horizontalAlignment">Horizontal alignment within the region.</param>
	/// <param name="qrText">The textual encoding to be used on the barcode.</param>
	void DrawBarcode(NRectangle rectangle, BarcodeType barcodeType, VerticalTextAlignment verticalAlignment, HorizontalTextAlignment horizontalAlignment, string qrText);

	/// <summary>
	/// Draws a QRcode in the specified location.
	/// </summary>
	/// <param name="rectangle">The rectangle where it should be positioned, if a larger size than the calculated is available then it could be aligned within the arrea.</param>
	/// <param name="verticalAlignment">Vertical aligenment within the rectangle.</param>
	/// <param name="horizontalAlignment">Horizontal alignment within the rectangle.</param>
	/// <param name="qrSize">The size of the QRCode image.</param>
	/// <param name="barcodeText">The text to be encoded as a barcode.</param>
	/// <returns>The area used by the qrcode</returns>
	NSize DrawQRcode(NRectangle rectangle, VerticalTextAlignment verticalAlignment, HorizontalTextAlignment horizontalAlignment, float qrSize, string barcodeText);
	/// <summary>
	/// Clips the current drawable area to the one specified, any element that tries to render outside this region should not be rendered.
	/// </summary>
	/// <param name="rectangle">The region to be set up as the current drawable rectangle.</param>
	void Clip(NRectangle rectangle);
	/// <summary>
	/// Reset the clipping to apply to the full drawable area.
	/// </summary>
	void ResetClip();

	/// <summary>
	/// Clears the current drawable surface.
	// Any element currently drawed should be removed from the drawable surface, it could not be a reset of the surface.
	/// </summary>
	void Clear();

	/// <summary>
	/// Translates the current drawable surface by the dx and dy offsets.
	/// </summary>
	/// <param name="dx">Modification of the horizontal coordinates.</param>
	/// <param name="dy">Modification of the vertical coordinates.</param>
	void Translate(float dx, float dy);

	/// <summary>
	/// Resets any translation performed, if translate was performed the cumulated value should be rolled back.
	/// </summary>
	void ResetTranslation();

    /// <summary>
    /// Flush the rendered values into the drawable surface.
    /// </summary>
    void Flush();
}
