/*
 * Wi-Fi contract: scan networks, connect with or without a password, read the current network,
 * toggle Wi-Fi, set an IP, keep the connection on.
 */
using System.Threading.Tasks;
using LanvaVel.Models;

namespace LanvaVel.Services
{
    public interface IConnectionManager
    {
        Task<string[]> SearchWifiNetworks();

        bool ConnectToWifi( string ssid, string password );

        bool ConnectToWifi( string ssid );

        WifiNetworkInfo GetCurrentWifiInfo();

        void SetIp( string ip );

		bool IsWifiEnabled();

		void SetWifiOnOff( bool on );
        
        void SetConnectionAlwaysOn();
    }
}
