/*
 * Holds one queued order's number, its status text, a flag for animating a status change and an
 * optional completion time. The two notifying setters return early on an equal value, so a binding
 * is refreshed only on a real change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvaVel.Models
{
    /// <summary>
    /// An order on the customer queue monitor. Status and AnimateStatusChange change after the order
    /// is shown, so they notify.
    /// </summary>
    public class QueuedOrder(string OrderNo) : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once from the primary-constructor parameter and read-only afterwards.
        /// </summary>
        public string OrderNo { get; } = OrderNo;

        private string _status;
        public string Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                OnPropertyChanged();
            }
        }

        private bool _animateStatusChange;
        public bool AnimateStatusChange
        {
            get => _animateStatusChange;
            set
            {
                if (_animateStatusChange == value) return;
                _animateStatusChange = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plain auto-property that raises no change notice, so a binding to it is not refreshed
        /// when it is set.
        /// </summary>
        public DateTime? Completed { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so Status and AnimateStatusChange
        /// each notify under their own name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
