/*
 * Exposes the tenant key from App.Model.AppSettings as a read-only ApiKey property for binding.
 */
using FreshMvvm;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using FenteTia.Models;

namespace LanvaVel.PageModels
{
    internal class ConnectOtherDevicePageModel : FreshBasePageModel
    {
        public string ApiKey
        {
            get {
                return App.Model.AppSettings.TenantKeySetting;
            }
        }
    }
}
