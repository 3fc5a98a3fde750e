/*
 * Maps a gateway code to a payment service taken from the dependency-injection container, and to a
 * RemotePosNsp value; both methods recognise the same three codes.
 */
using FenteTia.Models;
using Microsoft.Extensions.DependencyInjection;
using PrisaRix.Services.Payments.AppGateway;
using PrisaRix.Services.Payments.AppGateway.Nbg;
using PrisaRix.Services.Payments.AppGateway.Viva;
using System;

namespace LanvaVel.Services
{
    class AppPaymentGatewayResolver(IServiceProvider serviceProvider) : IAppPaymentGatewayResolver
    {
        /// <summary>
        /// An unknown code returns null rather than throwing, so callers must check the result;
        /// "viva" and "viva1155" both get the Viva service.
        /// </summary>
        public IPaymentAppGateway Resolve(string code)
            =>
            code switch
            {
                "viva" => serviceProvider.GetRequiredService<VivaPaymentService>(),
                "viva1155" => serviceProvider.GetRequiredService<VivaPaymentService>(),
                "nbg1155" => serviceProvider.GetRequiredService<NbgAppPaymentService>(),
                _ => null,
            };

        /// <summary>
        /// Unlike Resolve, an unknown code throws here.
        /// </summary>
        public RemotePosNsp GetRemoteNspCode(string code)
            =>
            code switch
            {
                "viva" => RemotePosNsp.Viva,
                "viva1155" => RemotePosNsp.Viva,
                "nbg1155" => RemotePosNsp.Nbg1155,
                _ => throw new Exception("not a valid nsp"),
            };
    }
}
