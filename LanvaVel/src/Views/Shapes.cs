/*
 * Drawable shape kinds: Rect or Circle.
 */
namespace LanvaVel.Views
{
    public enum Shapes { Rect, Circle }
}
