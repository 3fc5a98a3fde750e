/*
 * Size categories; the later names are aliases, so _80mm and Size576x688 both equal SM.
 */
namespace PrisaRix.Templates;
public enum ScreenSizes
{
    XXS,
    XS,
    SM,
    MD,
    LG,
    XL,
    S,
    M,
    L,
    Size384x688 = XS,
    Size576x688 = SM,
    Size792x688 = MD,
    _80mm = SM,
    _58mm = XS,
    _40mm = XXS,
    Small = XS
}
