/*
 * Holds one discovered printer's network address, MAC, display name and ping outcome, and raises
 * PropertyChanged after each setter except DiscoveryType's, so bound views refresh.
 */
using System;
using System.ComponentModel;

namespace PrisaRix.Hardware
{
    public class PrinterDiscoveryResult : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Setting DiscoveryType sends no change notification, so listeners don't see updates to
        /// it.
        /// </summary>
        public Type DiscoveryType { get; set; }

        private string _mac;
        public string MacAddress
        {
            get { return _mac; }
            // The event fires on every assignment, even an unchanged value, and the null check
            // skips raising it when nobody has subscribed.
            set { _mac = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(MacAddress))); }
        }
        private string _ip;
        public string IpAddress
        {
            get { return _ip; }
            set { _ip = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(IpAddress))); }
        }
        private bool _pingresult;
        public bool PingResult
        {
            get { return _pingresult; }
            // Until assigned, PingResult reads false.
            set { _pingresult = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(PingResult))); }
        }

        private string _friendlyName;
        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(FriendlyName))); }
        }
    }
}
