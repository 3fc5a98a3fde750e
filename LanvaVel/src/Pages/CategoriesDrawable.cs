/*
 * Paints one category cell. It picks fill and text colors, cuts a notch when the category has
 * children, fills the cell and centers its label.
 */
using LanvaVel.Helpers;
using LanvaVel.Models;
using LanvaVel.ViewModels;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Pages
{
    public class CategoriesDrawable: ICollectionViewDrawable
    {
        private const float folderTopHeight = 15;
        private Color gray = Color.FromArgb("#292929");

        public void DrawItem(object item, ICanvas canvas, float x, float y, float width, float height)
        {
            var category = (CategoryVM)item;


            // A category's own hex color takes priority over the theme colors, and its text color
            // is derived from that hex through ColorHelpers.
            if (!string.IsNullOrEmpty(category.ColorHex))
            {
                canvas.FillColor = Color.FromArgb(category.ColorHex);
                canvas.FontColor = Color.FromArgb(ColorHelpers.GetTextColor(category.ColorHex));
            }
            else if (App.Model.Theme == AppTheme.Dark)
            {
                canvas.FillColor = gray;
                canvas.FontColor = Colors.White;
            }
            else
            {
                canvas.FillColor = Colors.WhiteSmoke;
                canvas.FontColor = Colors.Black;
            }


            if (category.HasChildren)
            {
                // Clipping out the right two-thirds of the top strip leaves a tab over the left
                // third, so parent categories look like folders. For example, width 90 clips x+30
                // to x+90 over the first 15 units.
                canvas.SubtractFromClip(x + width / 3, y,  width - width/ 3, folderTopHeight);
            }
            canvas.FillRectangle(x, y, width, height);
            canvas.FontSize = 14;

            canvas.DrawString(category.perig, x, y, width, height, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
    }
}
