/*
 * Models one invoice line for editing. Only quantity, net unit price, VAT percent and discount
 * percent are stored, and every total is computed on read from them. Each setter raises
 * PropertyChanged for the derived values that depend on it, so bound totals refresh together.
 * Setters for the VAT-inclusive unit price and the discount amount translate back into the stored
 * fields. ConvertToParastLine and ConvertFromParastLine map between this shape and ParastLine
 * records.
 */
using FenteTia.Models;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace LanvaVel.ViewModels;

public class InvoiceItemVM : INotifyPropertyChanged
{
	private decimal _qnt;
	private decimal _discountPercent;
	private decimal _unitPriceUnVated;
	private string _description;
	private int _productId;
	private int? _idTransTr;
	private decimal _vatPercent;

	public decimal Qnt
	{
		get => this._qnt; set
		{
			if(decimal.Equals(this._qnt, value))
				return;

			this._qnt = value;
			// A quantity change leaves both unit prices as they are, so only the totals and the
			// quantity itself are announced.
			this.NotifyPropertyChanged(nameof(this.TotalPriceUnVated));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVated));
			this.NotifyPropertyChanged(nameof(this.TotalPriceUnVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.VatAmount));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.DiscountAmount));
			this.NotifyPropertyChanged(nameof(this.Qnt));
		}
	}

	public decimal DiscountPercent
	{
		get => _discountPercent; set
		{
			if(decimal.Equals(this._discountPercent, value))
				return;

			this._discountPercent = value;
			this.NotifyPropertyChanged(nameof(this.DiscountAmount));
			this.NotifyPropertyChanged(nameof(this.TotalPriceUnVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.VatAmount));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.DiscountPercent));
		}
	}

	public decimal UnitPriceUnVated
	{
		get => this._unitPriceUnVated; set
		{
			if(decimal.Equals(this._unitPriceUnVated, value))
				return;

			this._unitPriceUnVated = value;
			this.NotifyPropertyChanged(nameof(this.UnitPriceVated));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVated));
			this.NotifyPropertyChanged(nameof(this.TotalPriceUnVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.VatAmount));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.DiscountAmount));
			this.NotifyPropertyChanged(nameof(this.TotalPriceUnVated));
			this.NotifyPropertyChanged(nameof(this.UnitPriceUnVated));
		}
	}

	public string Description
	{
		get => this._description; set
		{
			if(string.Equals(this._description, value, StringComparison.Ordinal))
				return;

			this._description = value;
			this.NotifyPropertyChanged(nameof(this.Description));
		}
	}

	public int ProductId
	{
		get => this._productId; set
		{
			if(this._productId == value)
				return;

			this._productId = value;
			this.NotifyPropertyChanged(nameof(this.ProductId));
		}
	}

	public int? IdTransTr
	{
		get => this._idTransTr; set
		{
			if(int.Equals(this._idTransTr, value))
				return;

			this._idTransTr = value;
			this.NotifyPropertyChanged(nameof(this.IdTransTr));
		}
	}

	public decimal VatPercent
	{
		get => this._vatPercent; set
		{
			if(decimal.Equals(this._vatPercent, value))
				return;

			this._vatPercent = value;
			// The net unit price stays fixed when VAT changes, so the VAT-inclusive price and all
			// totals move; a net 10 at 24% becomes 12.40.
			this.NotifyPropertyChanged(nameof(this.UnitPriceVated));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVated));
			this.NotifyPropertyChanged(nameof(this.TotalPriceUnVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.VatAmount));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.DiscountAmount));
			this.NotifyPropertyChanged(nameof(this.VatPercent));
		}
	}

	public decimal UnitPriceVated
	{
		// For example, UnitPriceUnVated 10 with VatPercent 24 gives 10 * 1.24 = 12.40.
		get => this.UnitPriceUnVated * (1 + this.VatPercent / 100);
		set
		{
			if(decimal.Equals(this.UnitPriceVated, value))
				return;

			// The VAT-inclusive price is never stored: the value is divided back to a net price
			// and written through the UnitPriceUnVated setter, which raises its own notifications
			// as well.
			this.UnitPriceUnVated = value / (1 + this.VatPercent / 100);
			this.NotifyPropertyChanged(nameof(this.TotalPriceVated));
			this.NotifyPropertyChanged(nameof(this.TotalPriceUnVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.VatAmount));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.DiscountAmount));
			this.NotifyPropertyChanged(nameof(this.UnitPriceVated));
		}


	}

	public decimal TotalPriceUnVated
	{
		get => this.UnitPriceUnVated * this.Qnt;
	}
	public decimal TotalPriceVated
	{
		get => this.UnitPriceVated * this.Qnt;
	}
	public decimal TotalPriceUnVatedAfterDiscount
	{
		// The net after discount is backed out of the gross; with TotalPriceVated 24.80,
		// DiscountAmount 2.48 and 24% VAT, (24.80 - 2.48) / 1.24 = 18.00.
		get => (this.TotalPriceVated - this.DiscountAmount) / (1 + this.VatPercent / 100);
	}
	public decimal TotalPriceVatedAfterDiscount
	{
		get => this.TotalPriceVated - this.DiscountAmount;
	}
	public decimal VatAmount
	{
		// VAT is charged on the discounted net, so 18.00 * 0.24 = 4.32, and net plus VAT equals
		// TotalPriceVatedAfterDiscount.
		get => this.TotalPriceUnVatedAfterDiscount * (this.VatPercent / 100);
	}

	public decimal DiscountAmount
	{
		// The discount applies to the VAT-inclusive total and is rounded to 2 decimals: 10% of
		// 24.80 gives 2.48.
		get => Math.Round(this.TotalPriceVated * (this.DiscountPercent / 100), 2);
		set
		{
			if(decimal.Equals(this.DiscountAmount, value))
				return;

			// A zero total can't yield a percentage, so the discount resets to 0%. Otherwise the
			// amount becomes a percentage rounded to 2 decimals; 3 on 24.80 gives 12.10%, which
			// reads back as round(3.0008, 2) = 3.00.
			if(this.TotalPriceVated == 0)
				this.DiscountPercent = 0;
			else
				this.DiscountPercent = Math.Round(value * 100 / this.TotalPriceVated, 2);

			this.NotifyPropertyChanged(nameof(this.TotalPriceUnVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.VatAmount));
			this.NotifyPropertyChanged(nameof(this.TotalPriceVatedAfterDiscount));
			this.NotifyPropertyChanged(nameof(this.DiscountAmount));
		}
	}

	public ParastLine ConvertToParastLine()
	{
		// axia receives the net after discount, fpa the VAT on that net and ekpt the discount
		// amount; the remaining numeric fields are fixed at 0 and sxolia at an empty string.
		return new ParastLine
		{
			IdTransTr = this.IdTransTr,
			axia = this.TotalPriceUnVatedAfterDiscount,
			DHM_FOR = 0,
			ekpt = this.DiscountAmount,
			ekpt_100 = this.DiscountPercent,
			elga = 0,
			elog = 0,
			fpa = this.VatAmount,
			perig = this.Description,
			idAPOTH = this.ProductId,
			FPA_100 = this.VatPercent,
			miza = 0,
			posot = this.Qnt,
			sxolia = "",
			VatId = 0
		};
	}

	public static InvoiceItemVM ConvertFromParastLine(ParastLine line)
	{
		// Initializer order matters: VatPercent and Qnt must be set before UnitPriceVated, which
		// divides by the VAT factor, and DiscountAmount comes last because its percentage is
		// computed against TotalPriceVated. The unit price is rebuilt from the gross before
		// discount, e.g. (18.00 + 4.32 + 2.48) / 2 = 12.40; a posot of 0 makes that decimal
		// division throw DivideByZeroException.
		return new InvoiceItemVM
		{
			Description = line.perig,
			ProductId = line.idAPOTH,
			IdTransTr = line.IdTransTr,
			VatPercent = line.FPA_100,
			Qnt = line.posot,
			UnitPriceVated = (line.axia + line.fpa + line.ekpt) / line.posot,
			DiscountAmount = line.ekpt
		};
	}

	[field: System.NonSerialized()]
	public event PropertyChangedEventHandler PropertyChanged;

	protected void NotifyPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
