/*
 * Maps a string code to its payment app gateway and RemotePosNsp value.
 */
using FenteTia.Models;
using PrisaRix.Services.Payments.AppGateway;

namespace LanvaVel.Services;

internal interface IAppPaymentGatewayResolver
{
    public RemotePosNsp GetRemoteNspCode( string code );

    public IPaymentAppGateway Resolve(string code);
}
