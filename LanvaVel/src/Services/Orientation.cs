/*
 * Orientation options: Landscape, Portait or Auto.
 */
namespace LanvaVel.Services
{
    public enum Orientation { Landscape, Portait, Auto }
}
