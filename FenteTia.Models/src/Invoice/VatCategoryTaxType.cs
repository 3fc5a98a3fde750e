namespace FenteTia.Models.Invoice
{
    /// <summary>
    /// Tax kinds. Stored by position, with VatTax as 0.
    /// </summary>
    enum VatCategoryTaxType
    {
        VatTax,

        /// <summary>
        /// Για κάθε άλλο τέλος, το οποίο ενδεχομένως ζητείται στο πλαίσιο ενός παραστατικού.
        /// </summary>
        Tax,
        
        Withheld,

        /// <summary>
        /// Ποσοστό του Χαρτοσήμου, το οποίο επιβάλλεται στο έγγραφο.
        /// </summary>
        StampDuty,

        /// <summary>
        /// Αμοιβές (εθνικές η "Άλλου τύπου αμοιβή" που συμπεριλαμβάνονται στη συνολική αξία του εγγράφου)
        /// </summary>
        Fees,

        Deduction
    }
}
