/*
 * Describes a vehicle's identity, type, fuel, size and capacity. A separate record holds its
 * latest GPS position, keyed by the vehicle's Guid.
 */
using System;

namespace FenteTia.Models
{
    public class Vehicle
    {
        public Guid Id { get; set; }
        public string Number { get; set; }

        /// <summary>
        /// Application time until
        /// </summary>
        public DateTime? ActiveUntil { get; set; }

        public VehicleType Type { get; set; }
        public FuelType FuelType { get; set; }
        public int LoadCapacityKG { get; set; }
        public float Length { get; set; }
        public float Height { get; set; }
        public float Width { get; set; }
        public float ConsumptionPer100KM { get; set; }
        public int MaxPeople { get; set; }
        public string MakerName { get; set; }
    }


    /// <summary>
    /// Every property is required, so an initializer must set the vehicle id, both coordinates and
    /// the UTC update time together.
    /// </summary>
    public class VehicleGpsTracking
    {
        public required Guid VehicleId { get; set; }
        public required double Lat { get; set; }
        public required double Lng { get; set; }
        public required DateTime LastUpdateUtc { get; set; }
    }
}
