/*
 * External order sources; numbering starts at one and counts upward.
 */
namespace FenteTia.Models
{
    public enum ExternalProviders
    {
        KC = 1,
        KC_PhoneOperator,
        Foody,
        Efood,
        Wolt,
        Box,
        Fagi
    }
}
