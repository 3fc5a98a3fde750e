/*
 * Paints one extra cell: green when checked, white otherwise, with the description centered on the
 * left and a plus sign in a fixed column at the right edge.
 */
using LanvaVel.Helpers;
using LanvaVel.Models;
using LanvaVel.ViewModels;
using Microsoft.Maui.Graphics;


namespace LanvaVel.Pages
{
    public class ExtrasCollectionViewDrawable: ICollectionViewDrawable
    {
        public const float PlusWidth = 50;
        public void DrawItem(object item, ICanvas canvas, float x, float y, float width, float height)
        {

            var extra = (ExtraViewModel)item;

            if (extra.IsChecked)
            {
                canvas.FillColor = Colors.Green;
            }
            else
            {
                canvas.FillColor = Colors.White;
            }

            canvas.FontSize = 14;
            canvas.FillRectangle(x, y, width, height);

            // The text gets the width minus PlusWidth. For example, width 200 gives 150 for the
            // text, and the plus column starts at x+150.
            canvas.DrawString(extra.DescriptionWithQuantityAndPrice, x, y, width - PlusWidth, height, HorizontalAlignment.Center, VerticalAlignment.Center);
            canvas.DrawString("+", x + width - PlusWidth, y, PlusWidth, height, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
    }
}
