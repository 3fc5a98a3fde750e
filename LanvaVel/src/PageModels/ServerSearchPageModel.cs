namespace LanvaVel.PageModels
{
    # region Namespace Imports

    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using FreshMvvm.Maui;
    using FenteTia.Discovery;
    using Microsoft.Maui.Controls;

    #endregion

    /// <summary>
    ///     Class ServerSearchPageModel.
    /// </summary>
    /// <seealso cref="FreshBasePageModel" />
    internal class ServerSearchPageModel : FreshBasePageModel
    {
        #region Fields

        private ObservableCollection<ServerInfo> _servers;
        private bool _isSearching;
        /// <summary>
        /// One discovery instance is reused for every search; its timeout and retry settings are
        /// applied again before each search.
        /// </summary>
        private FenleViasDiscovery searcher = new FenleViasDiscovery();

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the servers.
        /// </summary>
        /// <value>The servers.</value>
        public ObservableCollection<ServerInfo> Servers
        {
            get
            {
                return _servers;
            }
            set
            {
                if (Equals(_servers, value))
                {
                    return;
                }

                _servers = value;
                RaisePropertyChanged(nameof(Servers));
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether a search is in progress.
        /// </summary>
        /// <value>The isSearching.</value>
        public bool IsSeaching
        {
            get
            {
                return _isSearching;
            }
            set
            {
                if (_isSearching == value) return;
                _isSearching = value;
                // SearchCommand is re-announced because its CanExecute depends on this flag.
                RaisePropertyChanged(nameof(SearchCommand));
                RaisePropertyChanged(nameof(IsSeaching));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServerSearchPageModel" /> class.
        /// </summary>
        public ServerSearchPageModel()
        {
            Servers = new ObservableCollection<ServerInfo>();
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the server IP selected command.
        /// </summary>
        /// <value>The server IP selected command.</value>
        public ICommand ServerIpSelectedCommand => new Command(async selection =>
        {
            // Returns the chosen server's IP to the calling page model; the selection must be a
            // ServerInfo or the cast throws.
            await PopPageModel(((ServerInfo)selection).Ip, true, false);
        });

        /// <summary>
        ///     Gets the server name selected command.
        /// </summary>
        /// <value>The server name selected command.</value>
        public ICommand ServerNameSelectedCommand => new Command(async selection =>
        {
            await PopPageModel(((ServerInfo)selection).Name, true, false);
        });

        #endregion

        #region Public Overrides

        /// <inheritdoc />
        protected override void ViewIsAppearing()
        {
            // A new search is started each time the page appears.
            SearchCommand.Execute(null);
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Starts the searching.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task StartSearching()
        {
            try
            {
                IsSeaching = true;
                // Earlier results are cleared so the list only shows servers from the current
                // search.
                Servers.Clear();
                // Timeout and Retries are set on FenleViasDiscovery before SearchServers runs.
                searcher.Timeout = 5000;
                searcher.Retries = 2;
                var servers = await searcher.SearchServers();
                foreach (var s in servers)
                    Servers.Add(s);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsSeaching = false;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the search command.
        /// </summary>
        /// <value>The search command.</value>
        public ICommand SearchCommand => new Command(async () => await StartSearching(), () => !IsSeaching);

        #endregion
    }
}
