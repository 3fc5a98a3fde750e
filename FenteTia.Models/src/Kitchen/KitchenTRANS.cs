/*
 * One kitchen order line with its quantity, extras and timing. Ready, Prepare and IsCanceled go
 * through PropertyChangedBase.SetProperty, so views bound to them refresh when they change.
 */
using System;

namespace FenteTia.Models.Kitchen
{
    public class KitchenTRANS : PropertyChangedBase
    {
        public int Id { get; set; }
        public int IdAPOTH { get; set; }
        public int IdLOGAR { get; set; }
        public string PERIG { get; set; }
        public decimal POSOT { get; set; }
        public ExtraModel[] Extras { get; set; }
        public DateTime PARAGTime { get; set; }
        public int Piato { get; set; }
        public int[] Tmhmata { get; set; }
        private decimal _ready;
        private decimal _prepare;
        private bool _isCanceled;
        public byte PrepareTime { get; set; }
        public DateTime TimeAdded { get; set; }
        public decimal Ready
        {
            get => _ready;
            set
            {
                SetProperty(value, ref _ready);
                // ReadyAndQnt is computed from Ready and has no setter of its own, so its change
                // is raised here by hand; without it, bound text would stay stale.
                OnPropertyChanged(nameof(ReadyAndQnt));
            }
        }
        public decimal Prepare
        {
            get => _prepare;
            set
            {
                SetProperty(value, ref _prepare);
            }
        }

        public decimal Passadoros { get; set; }

        public bool IsCanceled
        {
            get => _isCanceled;
            set
            {
                SetProperty(value, ref _isCanceled);
            }
        }

        /// <summary>
        /// Formats Ready with no decimals and POSOT with three; e.g. Ready 2 and POSOT 3 give "2 /
        /// 3.000" under an English culture.
        /// </summary>
        public string ReadyAndQnt => Ready.ToString("N0") + " / " + POSOT.ToString("N3");
    }
}
