/*
 * Holds a payment amount for a card and lets the UI enter it as text, which is parsed and rounded
 * into the decimal Amount.
 */
namespace LanvaVel.ViewModels;

using System;
using FenteTia.Models;
using System.ComponentModel;

public class PaymentVM : CreditCard, INotifyPropertyChanged
{
	private decimal amount;

	public event PropertyChangedEventHandler? PropertyChanged;
	public decimal Amount
	{
		get => amount;
		set
		{
			if (Equals(amount, value))
				return;
			amount = value;
			RaisePropertyChanged(nameof(Amount));
		}
	}

	public int CardId => ccardid;

	private string _amountString;

	public string AmountString
	{
		get => _amountString;
		set
		{
			if (string.Equals(_amountString, value))
				return;

			_amountString = value;

			// TryParse uses the current culture; text it cannot parse sets Amount to 0. Math.Round
			// defaults to banker's rounding, so 2.345 becomes 2.34.
			if (decimal.TryParse(value, out decimal sum))
				Amount = Math.Round(sum, 2);
			else
				Amount = 0;

			RaisePropertyChanged(nameof(AmountString));
			RaisePropertyChanged(nameof(Amount));
		}
	}

	public void RaisePropertyChanged(string prop)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
	}
}
