namespace PrisaRix.Templates;
/// <summary>
/// Order of members is not by size; do not rely on numeric comparison.
/// </summary>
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
    L
}
