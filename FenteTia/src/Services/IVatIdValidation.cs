/*
 * Contract that reports whether a VAT identification string is valid.
 */
namespace FenteTia.Services
{
    public interface IVatIdValidation
    {
        bool Validate(string vatId);
    }
}
