/*
 * Wraps the inherited order-line fields (quantity, unit price, discount, area, description) in
 * properties that raise PropertyChanged. It computes a displayed line value from the unit price,
 * the prices of the extras and the discount. The constructor subscribes to the Extras collection
 * so that adding, removing or editing an extra refreshes the dependent properties, and Dispose
 * removes those subscriptions. Static converters flatten the view models, including nested
 * SubItems, back into plain ParagItemModel objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FenteTia.Models;
using Microsoft.Maui.Controls.Xaml;

namespace LanvaVel.ViewModels
{
	public class OrderItemViewModel : ParagItemModel, IExtraItemViewModel, INotifyPropertyChanged, ICloneable, IDisposable
	{
		/// <summary>
		/// Περιγραφή ή επεξήγηση στο προϊόν.
		/// </summary>
		private string _description;

		/// <summary>
		/// QntWithDescr is built from this value, so its notification is raised here as well.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set
			{
				if (string.Equals(_description ,value)) return;
				_description = value;
				RaisePropertyChanged("QntWithDescr");
				RaisePropertyChanged("Description");
			}
		}

		FullyObservableCollection<ExtraViewModel> _extras;
		/// <summary>
		/// Notifies ExtrasInlineString and VirtualPrice because both are computed from the
		/// collection.
		/// </summary>
		public FullyObservableCollection<ExtraViewModel> Extras
        {
            get { return _extras; }
            set
            {
                if (Equals(_extras, value))
                    return;
                _extras = value;
				RaisePropertyChanged("ExtrasInlineString");
				RaisePropertyChanged("VirtualPrice");
				RaisePropertyChanged("Extras");
			}
        }


		/// <summary>
		/// Joins each extra's DescrWithQnt with ", "; an empty collection yields an empty string.
		/// </summary>
		public string ExtrasInlineString
		{
			get
			{
				return string.Join(", ", Extras.Select(x => x.DescrWithQnt).ToArray());
			}
		}


		public int CategoryId { get { return GroupId; } }

		/// <summary>
		/// Detaches the handlers attached in the constructor from the collection currently held in
		/// Extras.
		/// </summary>
		public void Dispose()
		{
			Extras.CollectionChanged -= Extras_CollectionChanged;
			Extras.ItemPropertyChanged -= Extras_ItemPropertyChanged;
		}

		/// <summary>
		/// Backed by the inherited sngPOSOT field; a change also invalidates VirtualPrice and
		/// QntWithDescr.
		/// </summary>
		public decimal Qnt
		{
			get { return sngPOSOT; }
			set
			{
				if (decimal.Equals(Qnt, value)) return;
				sngPOSOT = value;
				RaisePropertyChanged("VirtualPrice");
				RaisePropertyChanged("QntWithDescr");
				RaisePropertyChanged("Qnt");
			}
		}

		public byte Parea
		{
			get { return bYPO; }
			set
			{
				if (Parea == value) return;
				bYPO = value;
				RaisePropertyChanged("Parea");
			}
		}

		public decimal DiscountPercent
		{
			get { return EKPTOSH_100; }
			set
			{
				if (decimal.Equals(DiscountPercent, value)) return;
				EKPTOSH_100 = value;
				RaisePropertyChanged("VirtualPrice");
				RaisePropertyChanged("DiscountPercent");
			}
		}

		/// <summary>
		/// Only stored and notified; VirtualPrice does not use this amount.
		/// </summary>
		public decimal DiscountAmount
		{
			get { return AxiaEkpt; }
			set
			{
				if (decimal.Equals(DiscountAmount, value)) return;
				AxiaEkpt = value;
				RaisePropertyChanged("DiscountAmount");
			}
		}

		/// <summary>
		/// Example: UPrice 5, extras priced 1 and 0.5, Qnt 2 gives (5 + 1.5) × 2 = 13; with
		/// DiscountPercent 10 this becomes 13 × 0.9 = 11.7.
		/// </summary>
		public decimal VirtualPrice
		{
			get
			{
				// επιτόπου extras
				var sum = Extras.Select(ex => ex.FPrice).Sum();
				// εμφανιζόμενη αξία προϊόντος
				decimal virtualPrice = (UPrice + sum) * Qnt;
				if (DiscountPercent != 0m)
				{
					virtualPrice = virtualPrice * (1m - (DiscountPercent / 100));
				}
				// επιστροφή της τελικής αξίας
				return virtualPrice;
			}
		}

		public decimal UPrice
		{
			get { return TIMHM; }
			set
			{
				if (decimal.Equals(UPrice, value)) return;
				TIMHM = value;
				RaisePropertyChanged("VirtualPrice");
				RaisePropertyChanged("UPrice");
			}
		}

		/// <summary>
		/// Extras must be assigned before the handlers are attached, because the handlers are added
		/// to the instance the property returns.
		/// </summary>
		public OrderItemViewModel()
		{
			Extras = new FullyObservableCollection<ExtraViewModel>();
			Extras.CollectionChanged += Extras_CollectionChanged;
			Extras.ItemPropertyChanged += Extras_ItemPropertyChanged;
			SubItems = new List<IExtraItemViewModel>();
		}

		/// <summary>
		/// Fires when a property of any contained extra changes, such as its price.
		/// </summary>
		void Extras_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ExtrasInlineString"));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VirtualPrice"));
		}

		void Extras_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ExtrasInlineString"));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VirtualPrice"));
		}


		public IList<IExtraItemViewModel> SubItems
		{
			get { return _subitems; }
			set
			{
				if (Equals(_subitems, value))
					return;
				_subitems = value;
				RaisePropertyChanged("SubItems");
			}
		}

		public int GroupId
		{
			get { return _groupId; }
			set
			{
				if (_groupId == value) return;
				_groupId = value;
				RaisePropertyChanged("CategoryId");
				RaisePropertyChanged("GroupId");
			}
		}

		bool _confirmDelete;
		public bool ConfirmDelete
		{
			get { return _confirmDelete; }
			set
			{
				if (_confirmDelete == value) return;
				_confirmDelete = value;
				RaisePropertyChanged("ConfirmDelete");
			}
		}

		bool _isFocused;
		public bool Is_Focused
		{
			get { return _isFocused; }
			set
			{
				if (_isFocused == value) return;
				_isFocused = value;
				RaisePropertyChanged("Is_Focused");
			}
		}
		/// <summary>
		/// "N" formats with the current culture's group separators and, by default, two decimals,
		/// so Qnt 2 gives "2.00 X " followed by the description in an en-US culture.
		/// </summary>
		public string QntWithDescr
		{
			get
			{
				return Qnt.ToString("N") + " X " + Description;
			}
		}
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		IList<IExtraItemViewModel> _subitems;

		private int _groupId;

		/// <summary>
		/// The Cast throws InvalidCastException if any element is not an OrderItemViewModel.
		/// </summary>
		public static IEnumerable<ParagItemModel> ToParagItemModel(IEnumerable<IExtraItemViewModel> orderItems)
		{
			return ToParagItemModel(orderItems.ToArray().Cast<OrderItemViewModel>().ToArray());
		}

		/// <summary>
		/// Recurses through SubItems, producing a tree of ParagItemModel with the same shape;
		/// recursion stops at items with empty SubItems.
		/// </summary>
		public static IEnumerable<ParagItemModel> ToParagItemModel(IEnumerable<OrderItemViewModel> orderItems)
		{

			var ret = new List<ParagItemModel>();
			foreach (var item in orderItems)
			{
				// A null SubItems is replaced on the source item itself, so the recursive call
				// receives a non-null sequence.
				if (item.SubItems == null)
					item.SubItems = new List<IExtraItemViewModel>();
				ret.Add(new ParagItemModel
				{
					PERIG = item.Description,
					bYPO = item.Parea,
					Extras = item.Extras.ToArray().Cast<ExtraModel>().ToArray(),
					TIMHM = item.UPrice,
					sngPOSOT = item.Qnt,
					EKPTOSH_100 = item.DiscountPercent,
					BonusBlock = item.BonusBlock,
					idAPOTH = item.idAPOTH,
					IdBonus = item.IdBonus,
					KERASMA = item.KERASMA,
					PIATO = item.PIATO,
					guid = item.guid,
					idDiscount = item.idDiscount,
					SubItems = ToParagItemModel(item.SubItems).ToList()
				});
			}
			return ret;
		}

		/// <summary>
		/// Shallow copy: the clone shares the same Extras collection, SubItems list and
		/// PropertyChanged subscribers.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

        public void RaisePropertyChanged(string propertyName)
        {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// These explicit interface members forward directly to the inherited base fields.
		/// </summary>
		string IExtraItemViewModel.guid { get => base.guid; set => base.guid = value; }
		int IExtraItemViewModel.idAPOTH { get => base.idAPOTH; set => base.idAPOTH = value; }
		byte IExtraItemViewModel.PIATO { get => base.PIATO; set => base.PIATO = value; }
		bool IExtraItemViewModel.IsMenu { get => base.IsMenu; set => base.IsMenu = value; }
	}
}
