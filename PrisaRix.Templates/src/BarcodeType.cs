/*
 * Barcode symbologies for drawing; Code128 is an alias sharing CODE128's value.
 */
namespace PrisaRix.Templates;
public enum BarcodeType
{
    EAN13,
    CODE128,
    UPCE,
    PDF417,
    UPS,
    MicroPDF,
    Code39,
    Code128 = CODE128
}
