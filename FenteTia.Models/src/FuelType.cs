/*
 * Vehicle fuel or power source, used by Vehicle.FuelType.
 */
namespace FenteTia.Models
{
    public enum FuelType
    {
        Gas,
        Gasoline,
        Petrol,
        Electric,
        FuelCell,
    }
}
