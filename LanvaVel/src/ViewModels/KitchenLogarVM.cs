/*
 * Wraps a KitchenLOGAR order for a kitchen display. It formats the order time and the minutes
 * elapsed, a localized service type label and a plain-text ticket of the items. IsNew and Changed
 * are notifying flags, and UpdateTime refreshes the elapsed minutes and sets or clears IsNew by
 * the order's age.
 */
using FenteTia.Models.Kitchen;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;

namespace LanvaVel.ViewModels;

internal class KitchenLogarVM : KitchenLOGAR, INotifyPropertyChanged
{
	#region Displaying properties:

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Cache for PaperView, filled on its first read and never cleared here.
	/// </summary>
	private StringBuilder paperView= new StringBuilder();
	
	public string DatePARAGELIASString
	{
		get => DatePARAGELIAS.ToShortTimeString();
	}

	public string TimeElapsedString
	{
		// Total minutes since DatePARAGELIAS, rounded by the "00" format: 5.6 minutes shows "06",
		// 125 shows "125".
		get => DateTime.Now.Subtract(this.DatePARAGELIAS).TotalMinutes.ToString("00");
	}
	#endregion

	private bool _isNew;
	public bool IsNew { get => _isNew; set
		{
			if(_isNew==value)return;
			_isNew=value;
			NotifyPropertyChanged();
		}
	}


	private bool _changed;
	public bool Changed { get => _changed; set
		{
			if(_changed==value)return;
			_changed=value;
			NotifyPropertyChanged();
		}
	}

	public string ServiceTypeName
	{
		get
		{
			// Each known service type maps to its own localization key; any other value shows "-".
			if(this.ServiceType == FenteTia.Models.ServiceTypes.Delivery)
				return L10n.Localize("Kitchen_Delivery");
			else if(this.ServiceType == FenteTia.Models.ServiceTypes.Rest)
				return L10n.Localize("Kitchen_Rest");
			else if(this.ServiceType == FenteTia.Models.ServiceTypes.TakeAway)
				return L10n.Localize("Kitchen_TakeAway");
			else
				return "-";
		}
	}

    public string PaperView
    {
        get
        {
			// Once built, the cached text is returned unchanged, so later changes to Items don't
			// appear.
			if(this.paperView.Length > 0)
				return this.paperView.ToString();

			this.paperView.AppendLine();

			foreach(KitchenTRANS transaction in base.Items)
			{
				// Canceled lines are wrapped in X markers on both sides.
				if(transaction.IsCanceled)
					paperView.Append("XXXXXXXXX");

                // The quantity gets three decimals and is padded to 7 characters; 2 becomes
                // "2.000" plus two spaces under a culture using a period.
                paperView.Append(transaction.POSOT.ToString("N3").PadRight(7));
				paperView.Append(" X ");
				paperView.Append(transaction.PERIG);

                if(transaction.IsCanceled)
                    paperView.Append("XXXXXXXXX");
					
				paperView.AppendLine();

                if(transaction.Extras?.Length > 0)
				{
					// Each extra gets its own indented line, and the group is followed by a blank
					// line.
					foreach(FenteTia.Models.ExtraModel extra in transaction.Extras)
					{
						paperView.AppendLine("   ---" + extra.DescrWithModifiers);
					}
					paperView.AppendLine();
				}
            }


			return paperView.ToString();
        }
    }

	public void UpdateTime()
    {
		

		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TimeElapsedString)));
		var diff = DateTime.Now.Subtract(this.DatePARAGELIAS);
		// Under 3 minutes the order is marked new unless it is already new or Changed is set, so
		// clearing IsNew earlier is undone at the next call. At 3 minutes or more, IsNew is
		// cleared.
		if(diff.TotalMinutes < 3)
		{
			if(!IsNew && !Changed)
			{
				IsNew = true;
			}
			return;
		}
		
		if(IsNew)
			IsNew = false;
    }

	public ICommand ToggleIsNewCommand
	{
		// Each read builds a new Command; running it only sets IsNew to false and never back to
		// true.
		get => new Command(() =>
					{
						this.IsNew = false;
					});
	}

	protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
