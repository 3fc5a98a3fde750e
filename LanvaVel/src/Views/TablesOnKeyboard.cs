/*
 * Implements a keypad view for typing a table caption and selecting the matching table. Digit and
 * letter buttons append their text to captionTable, which a bound label shows. "<=" drops the last
 * character, and "OK" looks up a table whose whitespace-free caption equals the typed text and
 * executes TableCommand with that table's id. The grid is rebuilt whenever the allocated size
 * changes, and its arrangement depends on the current orientation. The single StackLayout field
 * holding the letter buttons is reused across rebuilds, so letters added by Load survive a
 * rotation.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using View = Microsoft.Maui.Controls.View;

namespace LanvaVel.Views;

public class TablesOnKeyboardView : ContentView, ITablesView
{
    public static Microsoft.Maui.Controls.BindableProperty TableCommandProperty = Microsoft.Maui.Controls.BindableProperty.Create("TableCommand", typeof(System.Windows.Input.ICommand), typeof(TablesOnKeyboardView));
    /// <summary>
    /// Backing field for captionTable; the setter raises a change only when the value actually
    /// differs, which keeps the label binding from refreshing on no-op writes.
    /// </summary>
    string alj = "";
    public string captionTable
    { get => alj; set { if (alj == value) return; alj = value; OnPropertyChanged(); } }
    public System.Windows.Input.ICommand TableCommand
    { get => (System.Windows.Input.ICommand)GetValue(TableCommandProperty); set { if (TableCommand == value) return; SetValue(TableCommandProperty, value); OnPropertyChanged(); } }
    double width = 0;
    double height = 0;
    bool isHorizontal = false;
    StackLayout layout = new StackLayout();
    Microsoft.Maui.Controls.ColumnDefinition lettersColumn = null;
    Microsoft.Maui.Controls.RowDefinition lettersRow = null;
    /// <summary>
    /// Builds a new grid from isHorizontal. Row 0 is the header with the caption label and the
    /// "&lt;=" button in column 2. Rows 1–3 hold digits 1–9, and row 4 holds "0" in column 0 and
    /// "OK" across columns 1–2. In landscape the letter scroller is column 3, spanning rows 1–4; in
    /// portrait it is row 5, spanning all three columns.
    /// </summary>
    void initializeGrid()
    {

        Grid grid = new Grid();
        Label label = new Label();
        label.BindingContext = this;
        label.VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center;
        label.HorizontalOptions = LayoutOptions.Center;
        label.FontSize = 22;
        label.FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold;
        label.SetBinding(Label.TextProperty, "captionTable");
        if (isHorizontal)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            lettersColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) };
            grid.ColumnDefinitions.Add(lettersColumn);

            grid.Children.Add(label);
            Grid.SetColumnSpan(label, 3);
            var btBack = new Button
            {
                Text = "<="
            };
            btBack.Clicked += Bt_Clicked;
            grid.Children.Add(btBack);
            Grid.SetColumn(btBack, 2);

            // The same layout instance is placed in a fresh ScrollView on each rebuild, so its
            // orientation must be reset to match the scroller's direction.
            layout.Orientation = StackOrientation.Vertical;
            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = layout,
            };
            grid.Add(scrollView, 3, 1);
            Grid.SetRowSpan(scrollView, 4);
        }
        else
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            lettersRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
            grid.RowDefinitions.Add(lettersRow);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            grid.Children.Add(label);
            Grid.SetColumnSpan(label, 2);
            var btBack = new Button();
            btBack.Text = "<=";
            btBack.Clicked += Bt_Clicked;
            grid.Children.Add(btBack);
            Grid.SetColumn(btBack, 2);
            layout.Orientation = StackOrientation.Horizontal;
            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Content = layout
            };
            grid.Children.Add(scrollView);
            Grid.SetRow(scrollView,5 );
            Grid.SetColumnSpan(scrollView, 3);
        }
        Button bt = new Button { Text = "0" };
        bt.Clicked += Bt_Clicked;
        grid.Children.Add(bt);
        Grid.SetRow(bt, 4);
        Button btOk = new Button { Text = "OK" };
        btOk.Clicked += Bt_Clicked;
        grid.Children.Add(btOk);
        Grid.SetRow(btOk, 4);
        Grid.SetColumn(btOk, 1);
        Grid.SetColumnSpan(btOk, 2);

        // Places digits left to right, wrapping after every third: i=0..2 gives 1,2,3 in row 1;
        // i=3..5 gives 4,5,6 in row 2; i=6..8 gives 7,8,9 in row 3.
        int column = 0, row = 1;
        for (int i = 0; i < 9; i++)
        {
            Button btI = new Button();
            btI.Text = (i + 1).ToString();
            btI.Clicked += Bt_Clicked;
            grid.Children.Add(btI);
            Grid.SetColumn(btI, column);
            Grid.SetRow(btI, row);
            column++;
            if ((i + 1) % 3 == 0)
            {
                row++;
                column = 0;
            }

        }
        if (Content != null)
        {
            Content = null;
        }
        Content = grid;
    }

    /// <summary>
    /// Derives letter prefixes from table captions by stripping all whitespace and then all digit
    /// runs, keeping the first occurrence of each and skipping empty results. For example, "A 12"
    /// and "A 7" both yield "A", "Bar 3" yields "Bar", and "15" yields nothing.
    /// </summary>
    public List<string> GetLettersFromTables()
    {
        List<string> letters = new List<string>();
        foreach (var table in App.Model.Tables)
        {
            string key = Regex.Replace(table.Value.Caption, @"\s+", "");
            key = Regex.Replace(key, @"\d+", "");
            if (letters.IndexOf(key) < 0 && !string.IsNullOrEmpty(key))
                letters.Add(key);
        }
        return letters;

    }

    /// <summary>
    /// The flat id is not used; this only reruns Load.
    /// </summary>
    public async Task ChangeFlatAsync(int idFlat)
    {
        await Load();
    }

    public void Clear()
    {
    }

    public int GetCurrentFlat()
    {
        return 0;
    }

    /// <summary>
    /// Clears the typed caption, then builds letter buttons only on the first load, when no tables
    /// are in the model and no letter buttons exist. Later calls do nothing beyond clearing the
    /// caption. With no letters, the letters track is shrunk to 1 unit so it takes almost no space.
    /// </summary>
    public async Task Load()
    {
        captionTable = string.Empty;
        if (App.Model.Tables.Count == 0 && layout.Children.Count == 0)
        {
            await App.Model.LoadLocalTables();
            var letters = GetLettersFromTables();
            if (letters?.Count > 0)
            {
                if (lettersColumn != null)
                    lettersColumn.Width = new GridLength(1, GridUnitType.Auto);
                if (lettersRow != null)
                    lettersRow.Height = new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                if (lettersColumn != null)
                    lettersColumn.Width = new GridLength(1, GridUnitType.Absolute);
                if (lettersRow != null)
                    lettersRow.Height = new GridLength(1, GridUnitType.Absolute);
            }
            foreach (var letter in letters)
            {
                Button btLetter = new Button { Text = letter, WidthRequest = 50 };
                btLetter.Clicked += Bt_Clicked;
                layout.Children.Add(btLetter);
            }
        }
    }

    /// <summary>
    /// Every keypad button, including letters, routes here and is identified by its text alone. An
    /// "OK" press with no matching table, or a matched id of 0 or less, leaves the caption
    /// unchanged and does not execute the command.
    /// </summary>
    private void Bt_Clicked(object sender, EventArgs e)
    {
        var bt = (Button)sender;
        if (bt.Text.Equals("<="))
        {
            captionTable = captionTable.Length > 0 ?
                                    captionTable.Substring(0, captionTable.Length - 1) : captionTable;
            return;
        }
        if (bt.Text.Equals("OK"))
        {
            int id = FindIdFromCaption(captionTable);
            if (id > 0)
            {
                TableCommand.Execute(id);
                return;
            }

        }
        else
            captionTable += bt.Text;
    }

    /// <summary>
    /// Compares captions with all whitespace removed on both sides, so typing "T12" matches a table
    /// captioned "T 12". It returns the first match in dictionary order, or 0 when none matches.
    /// </summary>
    private int FindIdFromCaption(string text)
    {
        foreach (var table in App.Model.Tables)
        {
            string key = Regex.Replace(table.Value.Caption, @"\s+", "");
            text = Regex.Replace(text, @"\s+", "");

            if (key.Equals(text))
                return table.Value.Id;
        }
        return 0;
    }

    /// <summary>
    /// Holds the last refresh task so that overlapping callers share it.
    /// </summary>
    Task taskRefreshStates = null;
    /// <summary>
    /// If a refresh is still running, the caller awaits that same task instead of starting another.
    /// Either way the method returns true once the refresh task completes.
    /// </summary>
    public async Task<bool> RefreshTablesStatesFromServerAsync()
    {
        if (taskRefreshStates != null && !taskRefreshStates.IsCompleted)
        {
            await taskRefreshStates;
            return true;
        }
        taskRefreshStates = App.Model.FetchAndSetTablesState(-1);
        await taskRefreshStates;
        return true;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Ignores the zero or sub-unit sizes reported before real layout, which would otherwise
        // build a grid for a meaningless orientation.
        if (width < 1 || height < 1)
            return;

        // Rebuilds only when the size actually changes. A square size counts as portrait, because
        // isHorizontal requires width strictly greater than height.
        if (this.width != width || this.height != height)
        {
            this.width = width;
            this.height = height;

            if (width > height)
                isHorizontal = true;
            else
                isHorizontal = false;
            initializeGrid();
        }
    }

    /// <summary>
    /// Returns a completed task with a null result; this view has no flats to show.
    /// </summary>
    public Task<FenteTia.Models.FLATS> ShowFirstFlatAsync()
    {
        return Task.FromResult<FenteTia.Models.FLATS>(null);
    }
}
