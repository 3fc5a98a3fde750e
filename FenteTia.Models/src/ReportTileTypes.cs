/*
 * Kinds of report tile: data view, text, chart or glance.
 */
namespace FenteTia.Models
{
    public enum ReportTileTypes
    {
        DataView,
        Text,
        Chart,
        Glance
    }
}
