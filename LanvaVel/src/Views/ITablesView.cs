using System.Windows.Input;
using System.Threading.Tasks;
using FenteTia.Models;

namespace LanvaVel.Views
{
    /// <summary>
    /// A table view is a view the main page places in its grid, found again by its AutomationId.
    /// </summary>
    internal interface ITablesView : IView
    {
        new string AutomationId { get; set; }

        ICommand TableCommand { get; set; }

        Task<bool> RefreshTablesStatesFromServerAsync();
        Task Load();
        void Clear();

        Task ChangeFlatAsync(int idFlat);
        /// <summary>
        /// GetCurrentFlat returns an int, the same kind of id ChangeFlatAsync takes.
        /// </summary>
        Task<FLATS> ShowFirstFlatAsync();
        int GetCurrentFlat();
    }
}
