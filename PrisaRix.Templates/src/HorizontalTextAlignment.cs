/*
 * Horizontal alignments; Start and RightBottom are aliases equal to Left and Right.
 */
namespace PrisaRix.Templates;
public enum HorizontalTextAlignment
{
    Left,
    Center,
    Right,
    Start = Left,
    RightBottom = Right
} 
