/*
 * Image scaling modes; ToFit, Fill and ToScale alias the three base values.
 */
namespace PrisaRix.Templates;
public enum ImageScaling
{
    DontResize,
    Resize,
    ResizeKeepRatio,
    ToFit = DontResize,
    Fill = Resize,
    ToScale = ResizeKeepRatio
}
