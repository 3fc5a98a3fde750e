/*
 * Contract for drawing one collection item inside a canvas rectangle.
 */
using Microsoft.Maui.Graphics;

namespace LanvaVel.Pages;

internal interface ICollectionViewDrawable
{
    void DrawItem( object item, ICanvas canvas, float x, float y, float width, float height );
}
