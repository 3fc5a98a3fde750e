using System.Windows.Input;
using FreshMvvm.Maui;
using LanvaVel.Models;

namespace LanvaVel.PageModels
{
    /// <summary>
    /// The first page: the user logs in with a password typed on the page's keypad. App creates it through
    /// FreshBasePageModel.ResolvePage, which needs the public parameterless constructor.
    /// </summary>
    partial class LoginPageModel : FreshBasePageModel
    {
        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password == value) return;
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        private bool _loggingIn = false;
        public bool LoggingIn
        {
            get { return _loggingIn; }
            set
            {
                if (_loggingIn == value) return;
                _loggingIn = value;
                RaisePropertyChanged(nameof(LoggingIn));
            }
        }

        private bool _isConnected = false;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected == value) return;
                _isConnected = value;
                RaisePropertyChanged(nameof(IsConnected));
            }
        }

        private WifiNetworkInfo? _networkInfo;
        public WifiNetworkInfo? NetworkInfo
        {
            get { return _networkInfo; }
            set
            {
                if (Equals(_networkInfo, value))
                    return;
                _networkInfo = value;
                RaisePropertyChanged(nameof(NetworkInfo));
            }
        }

        private bool _isNewUpdateAvailable = false;
        public bool IsNewUpdateAvailable
        {
            get { return _isNewUpdateAvailable; }
            set
            {
                if (_isNewUpdateAvailable == value) return;
                _isNewUpdateAvailable = value;
                RaisePropertyChanged(nameof(IsNewUpdateAvailable));
            }
        }

        public string ApplicationVersion => AppInfo.Version.ToString();

        /// <summary>Logs in with Password (the return key of the password entry and the Login button).</summary>
        public ICommand LoginCommand { get; protected set; }

        /// <summary>Checks the connection to the server (tapping the network line).</summary>
        public ICommand TestConnectionCommand { get; protected set; }

        /// <summary>Opens the update download (the button shown when IsNewUpdateAvailable).</summary>
        public ICommand DownloadUpdateCommand { get; protected set; }
    }
}
