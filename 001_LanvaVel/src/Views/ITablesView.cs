using System.Windows.Input;
using System.Threading.Tasks;
using FenteTia.Models;

namespace LanvaVel.Views
{
    internal interface ITablesView
    {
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
