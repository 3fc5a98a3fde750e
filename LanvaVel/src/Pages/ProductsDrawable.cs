/*
 * Renders one product cell on a MAUI canvas: it fills the cell rectangle with the product's
 * background color, then centers its perig text at 14 points.
 */
using LanvaVel.ViewModels;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Pages;

internal class ProductsDrawable : ICollectionViewDrawable
{
    public void DrawItem(object item, ICanvas canvas, float x, float y, float width, float height)
    {
        // The cast throws if a non-ProductViewModel item is passed.
        var product = (ProductViewModel)item;

        canvas.FillColor = product.Backgroundcolor;
        canvas.FillRectangle(x, y, width, height);

        canvas.FontSize = 14;
        canvas.DrawString(
            product.perig,
            x,
            y,
            width,
            height,
            HorizontalAlignment.Center,
            VerticalAlignment.Center);
    }
}
