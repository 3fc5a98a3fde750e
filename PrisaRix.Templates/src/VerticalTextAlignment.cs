/*
 * Vertical alignments; Left and RightBottom alias Top and Bottom, so they compare equal.
 */
namespace PrisaRix.Templates;
public enum VerticalTextAlignment
{
    Top,
    Center,
    Bottom,
    Left = Top,
    RightBottom = Bottom
}
