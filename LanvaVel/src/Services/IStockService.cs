/*
 * Product stock contract: refresh asynchronously, query one product's status, and apply stock to
 * product view models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvaVel.Models;
using LanvaVel.ViewModels;

namespace LanvaVel.Services;

internal interface IStockService
{
    Task EnsureFreshAsync();

    ProductStockStatuses GetStatus( int productId );

    void UpdateProductsStock( IEnumerable<ProductViewModel> products );
}
