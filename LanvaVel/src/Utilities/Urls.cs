namespace LanvaVel.Utilities;

/// <summary>
/// Addresses of the server the app is connected to, for calls that pass them on to the server.
/// </summary>
class Urls
{
    /// <summary>
    /// The connected server's address: its REST root (http://{ip}:31514/FENLEVIA/) when
    /// <paramref name="withApiPath"/> is set, else the server's root (http://{ip}:31514/).
    /// </summary>
    public string mopos_server(bool withApiPath)
    {
        var baseUrl = App.Model.Proxy?.api.BaseUrl;
        if (baseUrl == null || withApiPath)
            return baseUrl;
        return new Uri(baseUrl).GetLeftPart(UriPartial.Authority) + "/";
    }
}
