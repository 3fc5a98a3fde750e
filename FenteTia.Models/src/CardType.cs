/*
 * Card kinds, numbered from one: points, debit and discount.
 */
namespace FenteTia.Models
{
    public enum CardType
    {
        points = 1, debit = 2, discount = 3
    }
}
