/*
 * Implements IGraphics with no output. Clearing, clipping, translation, flush, rectangles and
 * barcodes are accepted and ignored, and the rectangle-based DrawString reports a zero size. A
 * caller that adds up the sizes returned from it therefore gets nothing added.
 */
using System;

namespace PrisaRix.Templates
{
    public class NullGraphics : IGraphics
    {
        /// <summary>
        /// The flag is stored and returned as set; nothing in this class reads it.
        /// </summary>
        public bool PreRendering { get; set; }

        public void Clear()
        {
        }

        public void Clip(NRectangle rectangle)
        {
        }

        public void DrawBarcode(NRectangle rectangle, BarcodeType barcodeType, VerticalTextAlignment verticalaligment, HorizontalTextAlignment horizontalAligment, string qrText)
        {
        }

        public void DrawImage(byte[] image, NRectangle rectangle, ImageScaling imageScaling, VerticalTextAlignment verticalaligment, HorizontalTextAlignment horizontalAligment, float opacity)
        {
            throw new NotImplementedException();
        }

        public void DrawLine(float x1, float y1, float x2, float y2, string color, float thikness)
        {
            throw new NotImplementedException();
        }

        public NSize DrawQRcode(NRectangle rectangle, VerticalTextAlignment verticalaligment, HorizontalTextAlignment horizontalAligment, float qrSize, string barcodeText)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All arguments are ignored, including the optional fillColor and useScale.
        /// </summary>
        public void DrawRectangle(NRectangle rectangle, string borderColor, float borderThikness, string fillColor = null, bool useScale = false)
        {
        }

        public NSize DrawString(string text, NFont font, string color, NRectangle rectangle, HorizontalTextAlignment horizontalTextAligment, VerticalTextAlignment verticalTextAligment, WrapMode wrapMode)
        {
            // default(NSize) has width 0 and height 0, so text passed here takes up no space in
            // any layout that sums these sizes.
            return default;
        }

        public NSize DrawString(string text, NFont font, string color, float x, float y, float maxWidth, HorizontalTextAlignment horizontalTextAligment, VerticalTextAlignment verticalTextAligment)
        {
            throw new NotImplementedException();
        }

        public void Flush()
        {
        }

        public void ResetClip()
        {

        }

        public void ResetTranslation()
        {

        }

        public void Translate(float dx, float dy)
        {
        }
    }
}
