/*
 * Abstract Grid that pairs a title label with a content view supplied by a subclass. The
 * constructor builds the layout once. In the default vertical mode the grid gets a 20-unit title
 * row above a star row. Otherwise it gets a 60-unit title column to the left of a star column. The
 * result of CreateView goes into the second cell. The Title bindable property feeds lblTitle
 * through its change callback.
 */
using System;
using Microsoft.Maui.Controls;

namespace LanvaVel.CustomControls
{
    public abstract class TitledBaseControl : Microsoft.Maui.Controls.Grid
    {
        #region attributes

        #region TitleProperty

        public static BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(TitledBaseControl),
                null, BindingMode.OneWay, null, TitleChanged);

        private static void TitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as TitledBaseControl;

            // newValue as string gives null for a null or non-string value, which clears the
            // label.
            control.lblTitle.Text = newValue as string;
        }

        #endregion TitleProperty

        #endregion attributes

        #region constructors

        public TitledBaseControl()
        {
            // CreateUI calls the virtual TextOrientation and the abstract CreateView before the
            // subclass constructor body has run, so overrides may rely only on field initializers
            // and their own work.
            CreateUI();
        }

        #endregion constructors

        #region properties

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                if (String.Equals(Title, value, StringComparison.Ordinal))
                    return;
                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion properties

        #region methods

        protected abstract View CreateView();

        protected virtual StackOrientation TextOrientation => StackOrientation.Vertical;

        private Label lblTitle = null;
        private View element = null;

        void CreateUI()
        {
            RowSpacing = 0;

            if (TextOrientation == StackOrientation.Vertical)
            {
                this.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                };
            }
            else
            {
                this.ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                };
            }

            lblTitle = new Label();
            // The title is added without SetRow or SetColumn, so it stays in row 0 or column 0.
            Children.Add(lblTitle);

            element = CreateView();

            if (TextOrientation == StackOrientation.Vertical)
            {
                Children.Add(element);
                // The cast to BindableObject only selects the Grid.SetRow overload, since a View
                // already is a BindableObject.
                SetRow((BindableObject)element, 1);
            }
            else
            {
                Children.Add(element);
                SetColumn((BindableObject)element, 1);
            }
        }

        #endregion methods
    }
}
