/*
 * Converts a color value to a "#RRGGBB" string: values starting with '#' and empty strings are
 * returned unchanged, while anything else is matched case-insensitively against a fixed table of
 * color names.
 */
namespace PrisaRix.Templates;

internal static class ColorHelper
{
    public static string ToHexColor(string color)
    {
        // return color if already in hex format
        if (color.Length > 0 && !color.StartsWith("#"))
        {
            switch (color.ToLower())
            {
                case "aqua": return "#00FFFF";
                case "black": return "#000000";
                case "blue": return "#0000FF";
                case "beige": return "#F5F5DC";
                case "brown": return "#A52A2A";
                case "coral": return "#FF7F50";
                case "cyan": return "#00FFFF";
                case "deeppurple": return "#3A243B";
                case "darkgray": return "#A9A9A9";
                case "fuchsia": return "#FF00FF";
                case "green": return "#008000";
                case "greenyellow": return "#ADFF2F";
                case "gray": return "#808080";
                case "gold": return "#FFD700";
                case "lightgray": return "#D3D3D3";
                case "lime": return "#00FF00";
                // Both spellings map to the same value.
                case "lavender":
                case "levander": return "#E6E6FA";
                case "silver": return "#C0C0C0";
                case "maroon": return "#800000";
                case "navy": return "#000080";
                case "red": return "#FF0000";
                case "royalblue": return "#4169E1";
                case "yellow": return "#FFFF00";
                case "olive": return "#808000";
                case "orange": return "#FFA500";
                case "orangered": return "#FF4500";
                case "purple": return "#800080";
                case "teal": return "#008080";
                case "white": return "#FFFFFF";
                case "whitesmoke": return "#F5F5F5";
                case "ivory": return "#FFFFF0";
                // Any name not in the table falls back to black.
                default: return "#000000";
            }
        }

        return color;
    }
}
