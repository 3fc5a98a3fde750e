/*
 * Shows an order's items in a list with an optional footer and a PLU keyboard row that can be
 * collapsed. Three bindable properties drive it. The item style picks which resource DataTemplate
 * the list uses. The footer view is placed into a placeholder. The keyboard flag sets the keyboard
 * row's height and control template. Swipe and tap handlers collapse and expand that row with
 * animations, and tapping an item selects it and passes it to the page model for editing.
 */
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LanvaVel.PageModels;

namespace LanvaVel.Pages
{
	public partial class OrderReview : ContentView, INotifyPropertyChanged
	{

		public enum ItemsViewStyles
        {
			Simple,
			WithPiatoParea
        }


		public static BindableProperty ItemsViewStyleProperty =
			BindableProperty.Create(
				propertyName: "ItemsViewStyle",
				returnType: typeof(ItemsViewStyles),
				declaringType: typeof(OrderReview),
				defaultValue: ItemsViewStyles.Simple,
				propertyChanged: itemsViewChanged,
				defaultBindingMode: BindingMode.OneWay);

		public static BindableProperty FooterProperty =
			BindableProperty.Create(
				propertyName: "Footer",
				returnType: typeof(View),
				declaringType: typeof(OrderReview),
				defaultValue: null,
				propertyChanged: footerChanged,
				defaultBindingMode: BindingMode.OneWay);

		public static BindableProperty ShowPLUKeyboardProperty =
			BindableProperty.Create(
				propertyName: "ShowPLUKeyboard",
				returnType: typeof(bool),
				declaringType: typeof(OrderReview),
				defaultValue: false,
				propertyChanged: showPLUKeyboardChanged,
				defaultBindingMode: BindingMode.OneWay);


		/// <summary>
		/// Last allocated size, kept so the template check below runs only when the size really
		/// changes.
		/// </summary>
		private double width = 0;
		private double height = 0;


		public OrderReview()
		{
			InitializeComponent();
		}


		public ItemsViewStyles ItemsViewStyle
        {
			get { return (ItemsViewStyles)GetValue(ItemsViewStyleProperty); }
			set
			{
				if (ItemsViewStyle != value)
				{
					SetValue(ItemsViewStyleProperty, value);
					// Bindings call SetValue directly and skip this setter, so the propertyChanged
					// callback, not this setter, applies the template.
					OnPropertyChanged(nameof(ItemsViewStyle));
				}
			}
		}

		public View? Footer
        {
			get { return (View?)GetValue(FooterProperty); }
            set
            {
				if(!Equals(Footer, value))
                {
					SetValue(FooterProperty, value);
					OnPropertyChanged(nameof(Footer));
                }
            }
        }


		public bool ShowPLUKeyboard
		{
			get { return (bool)GetValue(ShowPLUKeyboardProperty); }
			set
			{
				if (ShowPLUKeyboard != value)
				{
					SetValue(ShowPLUKeyboardProperty, value);
					OnPropertyChanged(nameof(ShowPLUKeyboard));
				}
			}
		}


		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (this.width != width || this.height != height)
			{
				this.width = width;
				this.height = height;

				// A size with only one nonzero dimension still counts as laid out.
				if (width > 0 || height > 0)
				{
					// MAUI does not call propertyChanged for a default value, so a view left on
					// Simple gets its template here. A template already set by the callback is
					// kept.
					if(lstOrderReview.ItemTemplate == null)
                    {
						SetViewStyleTemplate(ItemsViewStyle);
                    }
				}
			}
		}

		private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
		{
			// Only downward swipes collapse the keyboard. It slides down by its own height, is
			// hidden, and the row shrinks to 25 so the expand button still fits.
			if(e.Direction == Microsoft.Maui.SwipeDirection.Down)
            {
				await pluPlaceholder.TranslateTo(0, pluPlaceholder.Height, 250);
				pluPlaceholder.IsVisible = false;
				btnExpandKeyboard.IsVisible = true;

				pluKeyboardRow.Height = new GridLength(25);
				
				await this.TranslateTo (0, 0, 250);
			}
		}

		private async void ExpandPluKeyboard_Tapped(object sender, EventArgs e)
		{
			btnExpandKeyboard.IsVisible = false;

			// Restores the 220 height used by showPLUKeyboardChanged, and slides the placeholder
			// back from the offset the swipe left.
			pluKeyboardRow.Height = new GridLength(220);
			pluPlaceholder.IsVisible = true;
			await pluPlaceholder.TranslateTo(0, 0, 250);
		}

        private static void itemsViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
			OrderReview? control = bindable as OrderReview;
			if (control is null) return;

			ItemsViewStyles viewStyle = (ItemsViewStyles)newValue;

			control.SetViewStyleTemplate(viewStyle);
		}


		private void SetViewStyleTemplate(ItemsViewStyles viewStyle)
        {
			// Any style other than Simple, here WithPiatoParea, uses the second template. The
			// resource indexer throws if the key is missing.
			if(viewStyle == ItemsViewStyles.Simple)
            {
				lstOrderReview.ItemTemplate = (DataTemplate)this.Resources["commonItemsTemplate"];
				return;
            }

			lstOrderReview.ItemTemplate = (DataTemplate)this.Resources["piato_parea_template"];;
		}


		private static void footerChanged(BindableObject bindable, object oldValue, object newValue)
		{
			OrderReview? control = bindable as OrderReview;
			if (control is null) return;

			// A null or non-View value clears the placeholder.
			control.footerPlaceHolder.Content = newValue as View;
		}


		private void OrderItemSelect(object sender, TappedEventArgs e)
		{

			// The explicit cast throws if a non-null parameter is not an IExtraItemViewModel. The
			// page model call is skipped when the binding context is not an OrderPageModel.
			lstOrderReview.SelectedItem = e.Parameter;
			(this.BindingContext as OrderPageModel)?.SetEditingItem((IExtraItemViewModel)e.Parameter);
		}


		private static void showPLUKeyboardChanged(BindableObject bindable, object oldValue, object newValue)
		{
			OrderReview? control = bindable as OrderReview;
			if (control is null) return;

			// Turning the keyboard off removes its template and sets the row to 0. The swipe
			// collapse instead keeps 25 for the expand button.
			if((bool)newValue == true)
            {
				//Set the pluRow height
				control.pluKeyboardRow.Height = new GridLength(type: GridUnitType.Absolute, value: 220);

				//Set the control Template for the placeholder to the pluKeyboardTemplate
					control.pluPlaceholder.ControlTemplate = (control.Resources["pluKeyboardTemplate"] as ControlTemplate);
            }
			else
            {
				//Set the control Template for the placeholder to null
				control.pluPlaceholder.ControlTemplate = null;

				//Set the pluRow height
				control.pluKeyboardRow.Height = new GridLength(type: GridUnitType.Absolute, value: 0);
			}

		}
	}
}
