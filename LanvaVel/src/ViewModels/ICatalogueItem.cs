/*
 * Common view of a catalogue entry: id, description, price and image URL.
 */
namespace LanvaVel.ViewModels;

internal interface ICatalogueItem
{
    int GetId();

    string Description { get; }

    decimal Price { get; }

    string ImageUrl { get; }
}
