/*
 * Lets the user search, page through, pick, create and look up customers in a modal page.
 * Customers are fetched through the proxy in pages of 100 starting at offset, filtered by Filter,
 * and appended to the bound collection. A search clears the list and resets the offset, while load
 * more advances it by one page. Selecting a customer with a positive id closes the modal page and
 * returns that customer. The edit form is used for a new customer and can be filled from an online
 * lookup by VAT id. On save, the id returned by the server is used to reload the stored record.
 */
using FreshMvvm.Maui;
using LanvaVel.Services;
using FenteTia;
using FenteTia.Models;
using FenteTia.Proxy;
using Microsoft.Maui;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace LanvaVel.PageModels
{
    internal class CustomersPageModel : FreshBasePageModel
    {

		/// <summary>
		/// Page size. It also decides whether load more is offered.
		/// </summary>
		private readonly int limit = 100;
		/// <summary>
		/// Offset of the next page to fetch: 0 after a search, then 100, 200 and so on as load more
		/// is pressed.
		/// </summary>
		private int offset;

		private ObservableCollection<Customer> customers;
		public ObservableCollection<Customer> Customers
		{
			get => customers;
			set
			{
				if(object.Equals(customers, value))
					return;

				customers = value;
				RaisePropertyChanged("Customers");
			}
		}

		private List<TownModel> towns;
		public List<TownModel> Towns
		{
			get => towns;
			set
			{
				if (object.Equals(towns, value))
					return;

				towns = value;
				RaisePropertyChanged("Towns");
			}
		}

		private Customer selectedCustomer;
		public Customer SelectedCustomer
		{
			get => selectedCustomer;
			set
			{
				if(object.Equals(selectedCustomer, value))
					return;

				selectedCustomer = value;
				RaisePropertyChanged("SelectedCustomer");
			}
		}

		/// <summary>
		/// True while the edit form for SelectedCustomer is shown. GoBackCommand leaves this mode
		/// before it closes the page.
		/// </summary>
		private bool isEditing;
		public bool IsEditing
		{
			get => isEditing;
			set
			{
				if (isEditing == value)
					return;

				isEditing = value;
				RaisePropertyChanged("IsEditing");
			}
		}

		private string filter;
		public string Filter
		{
			get => filter;
			set
			{
				if (string.Equals(filter, value))
					return;

				filter = value;
				RaisePropertyChanged("Filter");
			}
		}

		private bool isBusy;
		public bool IsBusy
		{
			get => isBusy;
			set
			{
				if (isBusy == value)
					return;

				isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		/// <summary>
		/// Shown when the list is empty: a searching message while a search runs, and a no-results
		/// message once nothing is found.
		/// </summary>
		private string emptyText;
		public string EmptyText
		{
			get => emptyText;
			set
			{
				if (string.Equals(emptyText, value))
					return;

				emptyText = value;
				RaisePropertyChanged("EmptyText");
			}
		}

		private bool isLoadMoreVisible;
		public bool IsLoadMoreVisible 
		{ 
			get => isLoadMoreVisible;
			set
			{
				if (isLoadMoreVisible == value) 
					return;

				isLoadMoreVisible = value;
				RaisePropertyChanged("IsLoadMoreVisible");
			}
		}
		

		public CustomersPageModel()
		{
			Customers = new ObservableCollection<Customer>();
		}
		

		protected override async void ViewIsAppearing()
		{
			await FetchCustomers();
		}

		/// <summary>
		/// This appends one page at the current offset. Callers reset or advance the offset first.
		/// When no page comes back the error is shown and the list stays as it was.
		/// </summary>
		async Task FetchCustomers()
		{
			try
			{
				// Filter is passed as it stands and is null until the user types one.
				var fetchedCustomers = await App.Model.Proxy.GetAllPelatsAsync(offset, limit, Filter);

				if (fetchedCustomers is not null)
				{
					foreach (var customer in fetchedCustomers)
						Customers.Add(customer);
				}
				else if (App.Model.Proxy.api.LastRequestFaild)
					await DisplayAlert(string.Empty, App.Model.Proxy.api.LastRequestError, "OK");

				if (Customers.Count == 0)
					EmptyText = L10n.Localize("NoResults");

				// This compares the count of the page just fetched with the page size. A full page
				// means more customers may follow, so load more stays visible.
				IsLoadMoreVisible = fetchedCustomers?.Length == limit;
			}
			catch (Exception ex)
			{
				await DisplayAlert(string.Empty, ex.Message, "OK");
			}
		}

		
		public ICommand SearchCommand
		{
			get
			{
				return new Command(async () =>
				{
					IsBusy = true;

					// Clearing the list and resetting the offset before fetching makes a search
					// start from the first page of the new filter, not append to old results.
					Customers.Clear();
					offset = 0;
					EmptyText = L10n.Localize("Search") + "...";

					await FetchCustomers();

					IsBusy = false;
				});
			}
		}



		public ICommand SelectionCommand
		{
			get
			{
				return new Command(async () =>
				{
					// SelectedCustomer is read only after a 500 ms wait. A customer whose id is 0
					// or less does not close the page.
					await Task.Delay(500);

					if (SelectedCustomer is not null && SelectedCustomer.id > 0 )
					{
                        // The chosen customer is handed back as the result of the modal page.
                        await PopPageModel(SelectedCustomer, animate: true, modal: true);
                    }
				});
			}
		}



		public ICommand LoadMoreCommand
		{
			get
			{
				return new Command(async (o) =>
				{
					try
					{
						IsBusy = true;
						// The offset moves on before the fetch, for example from 0 to 100 for the
						// second page.
						offset += limit;
						await FetchCustomers();
					}
					catch (Exception)
					{

					}
					finally
					{
						IsBusy = false;
					}
				});
			}
		}

		public ICommand AddNewCommand
		{
			get
			{
				return new Command(() => 
				{
					// A blank customer opens the edit form in place of any current selection.
					SelectedCustomer = new Customer();
					IsEditing = true;
				});
			}
		}

		public ICommand SaveEditingCommand
		{
			get
			{
				return new Command(async () =>
				{
					IsBusy = true;
					// A VAT id is required. Without one the user is told and nothing is sent.
					if (string.IsNullOrEmpty(SelectedCustomer.afm))
					{
						await DisplayAlert(L10n.Localize("Failure"), L10n.Localize("YouMustProvideVatId"), "ΟΚ");
						IsBusy = false;
						return;
					}

					var result = await App.Model.Proxy.SaveNewPelatAsync(SelectedCustomer);

					// A reply starting with $ is shown as a message, and the customer stays in
					// editing mode.
					if (result.StartsWith("$"))
					{
						await DisplayAlert("", result, "OK");
					}
					else
					{
						// Any other reply is taken as the new id. If it does not parse as an
						// integer, nothing more happens and the form stays open.
						if (int.TryParse(result, out int id))
						{
							SelectedCustomer.id = id;
							// The saved record is fetched back by id and its fields are copied
							// onto SelectedCustomer, so the list shows what the server stored.
							var newData = await App.Model.Proxy.GetCustomerByIdAsync(id);


							SelectedCustomer.lastname = newData.lastname;
							SelectedCustomer.Name = newData.Name;
							SelectedCustomer.phone1 = newData.phone1;
							SelectedCustomer.tk = newData.tk;
							SelectedCustomer.address = newData.address;
							SelectedCustomer.firstname = newData.firstname;
							SelectedCustomer.fathername = newData.fathername;
							SelectedCustomer.fax = newData.fax;
							SelectedCustomer.town = newData.town;
							SelectedCustomer.DOY = newData.DOY;
							SelectedCustomer.work = newData.work;
							SelectedCustomer.afm = newData.afm;

							// The list is replaced by the saved customer alone, and editing ends
							// with nothing selected.
							Customers.Clear();
							Customers.Add(SelectedCustomer);
							SelectedCustomer = null;
							IsEditing = false;

						}
					}
					IsBusy = false;
				});
			}
		}

		public ICommand SearchCustomerOnlineCommand
		{
			get
			{
				return new Command(async () =>
				{

					if (string.IsNullOrWhiteSpace(SelectedCustomer.afm))
					{
						await DisplayAlert(L10n.Localize("Failure"), L10n.Localize("YouMustProvideVatId"), "ΟΚ");
						return;
					}


					
					IsBusy = true;
					try
					{

						Customer cusinfo = await App.Model.Proxy.SearchCustomerOnLineAsync(SelectedCustomer.afm);

						// The lookup result replaces SelectedCustomer only when it has a non-empty
						// VAT id. Any exception shows a search-failed alert instead.
						if (cusinfo != null && cusinfo.afm.Length > 0)				
							SelectedCustomer = cusinfo;						
													
					}
					catch (Exception)
					{
						await DisplayAlert(L10n.Localize("SearchFailed"), L10n.Localize("GiveValidVatID"), "ΟΚ");					
					}
					finally 
					{ 
						IsBusy = false;
					}



				});
			}
		}


		public ICommand GoBackCommand
		{
			get
			{
				return new Command(async () =>
				{
					if (IsEditing)
					{
						// Back first leaves the edit form; a second back closes the modal page
						// with a null result.
						IsEditing = !IsEditing;
					}
					else
					{
						await PopPageModel(null, animate: true, modal: true);
					}
				});
			}
		}
	}
}
