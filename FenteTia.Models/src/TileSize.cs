namespace FenteTia.Models
{
    /// <summary>
    /// Stored by position.
    /// </summary>
    public enum TileSize
    {
        Small,
        Medium,
        Wide,
        Full//2x2 size
    }
}
