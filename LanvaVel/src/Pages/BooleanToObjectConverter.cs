using LanvaVel.Converters;

namespace LanvaVel.Pages
{
    /// <summary>
    /// A bool as OnTrue or OnFalse of any type; TableItemsPage's AreAllSelectedCheckBox (glyph),
    /// exoflimenoConverter (text) and IsPortrait2Orientation (StackOrientation) resources are instances of it.
    /// </summary>
    class BooleanToObjectConverter : BooleanToValueConverter<object> { }
}
