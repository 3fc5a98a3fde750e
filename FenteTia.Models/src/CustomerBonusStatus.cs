/*
 * Declares no members, so an instance carries no data.
 */
namespace FenteTia.Models
{
    public class CustomerBonusStatus
    {
    }

}
