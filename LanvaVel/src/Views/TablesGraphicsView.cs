/*
 * Draws the tables of the selected floor onto one GraphicsView inside a ScrollView, either as a
 * six-column grid or as a scaled floor plan; the constructor picks the mode once from app
 * settings. ChangeFlatAsync sets _currentFlat, starts fetching table states, sizes the canvas in
 * grid mode, waits for layout, then invalidates. The redraw that follows calls Draw, which paints
 * every table whose iFlat matches _currentFlat and stores each one's RenderRegion on the shared
 * App.Model.Tables entry. A finished touch is hit-tested against those regions, so taps only find
 * tables after at least one draw.
 */
using System.Windows.Input;
using LanvaVel.ViewModels;
using CommunityToolkit.Mvvm.Input;
using FenteTia.Models;
using LanvaVel.Services;

namespace LanvaVel.Views;

public partial class TablesGraphicsView : ContentView, ITablesView, IDrawable
{
    private const int TABLESGRID_COLUMNS = 6;
    /// <summary>
    /// Each grid row is 6 * 13 + 2 = 80 units tall.
    /// </summary>
    private const int TABLESGRID_HEIGHT = TABLESGRID_COLUMNS * 13 + 2;
    private const double padding = 2;
    /// <summary>
    /// Read only in the constructor, so a later settings change does not switch an existing view's
    /// mode.
    /// </summary>
    private readonly bool TablesAsGrid;
    private readonly IDataStorageService dataStorageService;
    private int? _currentFlat;
    private GraphicsView tablesGraphics;

    public ICommand TableCommand
    {
        get => _tableCommand;
        set
        {
            if (Equals(_tableCommand, value))
                return;
            _tableCommand = value;
            OnPropertyChanged(nameof(TableCommand));
        }
    }

    /// <summary>
    /// A do-nothing command by default, so the touch handler can call Execute before any command is
    /// assigned.
    /// </summary>
    private ICommand _tableCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() => { });
    /// <summary>
    /// Size at the last floor load; OnSizeAllocated compares against these to skip redundant
    /// reloads.
    /// </summary>
    private double lastWidth;
    private double lastHeight;

    public TablesGraphicsView(IDataStorageService dataStorageService)
    {
        TablesAsGrid = App.Model.AppSettings.TablesAsGridSetting;
        var mainGrid = new Grid();

        var scrollView = new ScrollView();

        tablesGraphics = new GraphicsView { Drawable = this };
        tablesGraphics.EndInteraction += TablesGraphics_EndInteraction;
        scrollView.Content = tablesGraphics;

        mainGrid.Children.Add(scrollView);


        Content = mainGrid;
        this.dataStorageService = dataStorageService;
    }

    private void TablesGraphics_EndInteraction(object sender, TouchEventArgs e)
    {
        // Hit-tests the first touch point against the RenderRegion written by the last Draw; the
        // loop stops at the first matching table, so with overlapping regions the earlier
        // dictionary entry wins.
        var p = e.Touches.First();
        foreach (var kv in App.Model.Tables)
            if (kv.Value.iFlat == _currentFlat && kv.Value.RenderRegion.Contains(p))
            {
                TableCommand.Execute(kv.Value.Id);
                return;
            }
    }


    public async Task Load()
    {
        // Loads local tables only when none are held yet; a non-empty collection is left as is.
        if (App.Model.Tables.Count == 0) await App.Model.LoadLocalTables();
    }

    protected override async void OnSizeAllocated(double width, double height)
    {
        // Reloads only when both width and height differ from the recorded size and a floor has
        // already been chosen.
        if (width > 0 && height > 0
                      && width != lastWidth && height != lastHeight
                      && _currentFlat.HasValue)
        {
            lastWidth = width;
            lastHeight = height;
            await ChangeFlatAsync(_currentFlat.Value);
        }
    }


    #region Interface ITablesView

    public void Clear()
    {
        // Nothing is removed from the model; invalidating just makes the next Draw repaint from
        // current data.
        tablesGraphics?.Invalidate();
    }

    public async Task<bool> RefreshTablesStatesFromServerAsync()
    {
        // False tells the caller that no floor is selected, so nothing was fetched.
        if (_currentFlat == null)
            return false;

        //Получаем последние изменения со сервера
        await App.Model.FetchAndSetTablesState(_currentFlat.Value);

        //Обновляем цвета столов на экране
        SetTablesColor(null);

        return true;
    }

    public void SetTablesColor(int? tableId)
    {
        // The tableId argument is not used: colours are read from the model during Draw, so the
        // whole canvas is redrawn.
        tablesGraphics.Invalidate();
    }


    public async Task ChangeFlatAsync(int idFlat)
    {
        // Any failure, including one from the state fetch, is swallowed here; _currentFlat keeps
        // the new floor even then.
        try
        {
            Clear();
            _currentFlat = idFlat;
            // The fetch starts before sizing and the layout wait, so the network call runs while
            // those steps proceed.
            var fetchTask = App.Model.FetchAndSetTablesState(_currentFlat.Value);
            if (TablesAsGrid)
            {
                // Count / 6 is integer division: 14 tables give 2, so 2 * (80 + 2) + 80 = 244;
                // Math.Max keeps the canvas at least as tall as the view so it fills it.
                tablesGraphics.HeightRequest = Math.Max(App.Model.Tables.Where(x => x.Value.iFlat == idFlat).Count() /
                                                    TABLESGRID_COLUMNS * (TABLESGRID_HEIGHT + padding) + TABLESGRID_HEIGHT,
                    Height);
            }

            while (Height <= 0) await Task.Delay(50);
            // The loop above polls every 50 ms until layout gives the view a positive Height; only
            // then are the fetched states awaited and the canvas redrawn.
            await fetchTask;
            // Recording the size now stops the next OnSizeAllocated for the same size from loading
            // the floor a second time.
            lastHeight = Height;
            lastWidth = Width;
            tablesGraphics.Invalidate();
        }
        catch (Exception)
        {
        }
    }
    #endregion

    public async Task<FLATS?> ShowFirstFlatAsync()
    {
        var flats = await dataStorageService.GetFlatsAsync();
        // Null when there are no floors; otherwise the first floor is shown and also returned to
        // the caller.
        if (!flats.Any()) return null;
        await ChangeFlatAsync(flats.First().Id);
        return flats.First();
    }

    #region Interface ITablesView

    public int GetCurrentFlat()
    {
        // 0 stands for "no floor selected yet".
        return _currentFlat ?? 0;
    }

    #endregion
    //================================================
    //========= [ Draw tables and client code ] ======
    //================================================
    #region Interface IDrawable
    
    #region Metrics

    private double minWidth;
    private double minHeight;
    private double maximumWidth;
    private double maximumHeight;
    /// <summary>
    /// Chair size as a fraction of a table dimension; round tables are also shrunk by this fraction
    /// to leave a ring for chairs.
    /// </summary>
    private const float ChairToTableRatio = 0.14f;
    private const float ChairSpacing = 0;

    #endregion

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        try
        {
            // Exceptions are swallowed so a bad table entry cannot break the paint pass.
            if (this.TablesAsGrid)
                DrawTablesAsGrid(canvas);
            else
                DrawTablesAsMap(canvas);
        }
        catch (Exception)
        {
        }
    }

    private void DrawTablesAsGrid(ICanvas canvas)
    {
        try
        {
            //font size
            var fontSize = (float)App.Model.AppSettings.TablesFontSizeSetting;
            // Cell width is the view width split into six; for example 600 wide gives 100, and
            // each drawn cell is 98 wide after padding.
            var width = base.Width / TABLESGRID_COLUMNS;
            var i = 0;
            var j = 0;
            foreach (var kv in App.Model.Tables)
                if (kv.Value.iFlat == _currentFlat)
                {
                    // j is the column and i the row; the 7th table on the floor gets i = 1, j = 0,
                    // so its y is 1 * 80 + 2 = 82.
                    var rect = new Rect(j * width + padding, //x
                        i * TABLESGRID_HEIGHT + padding, //y
                        width - padding,
                        TABLESGRID_HEIGHT - padding
                    );
                    // The state's numeric value indexes TableColors, so that list needs an entry
                    // for every state value.
                    var color = App.Model.TableColors[(int)App.Model.Tables[kv.Key].State];
                    canvas.FillColor = color;
                    canvas.FillRectangle(rect);
                    canvas.FontSize = fontSize;
                    canvas.DrawString(kv.Value.Caption, (float)rect.X, (float)rect.Y,
                        (float)rect.Width, (float)rect.Height,
                        HorizontalAlignment.Center, VerticalAlignment.Center,
                        TextFlow.ClipBounds);
                    // Saved so the touch handler can map a tap back to this table.
                    kv.Value.RenderRegion = rect;
                    j++;
                    // After column index 5 the walk wraps to the first column of the next row.
                    if (j > TABLESGRID_COLUMNS - 1)
                    {
                        i++;
                        j = 0;
                    }
                }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Draws the current floor as its plan: each table where its X, Y, Width and Height put it,
    /// scaled so the whole plan fits the view, round or rectangular by its Shape, with its chairs
    /// and caption, in the colour of its state.
    /// </summary>
    private void DrawTablesAsMap(ICanvas canvas)
    {
        var tables = App.Model.Tables.Values.Where(x => x.iFlat == _currentFlat).ToList();
        if (tables.Count == 0)
            return;

        // The extents come from the largest X + Width and Y + Height, so the plan is measured from
        // 0,0, not from the leftmost or topmost table.
        maximumWidth = tables.Max(x => x.X + x.Width);
        maximumHeight = tables.Max(x => x.Y + x.Height);
        if (maximumWidth <= 0 || maximumHeight <= 0)
            return;
        // One scale for both axes keeps the proportions; for example a 404x304 view and a 200x100
        // plan give min(400/200, 300/100) = 2.
        var scale = Math.Min((Width - 2 * padding) / maximumWidth, (Height - 2 * padding) / maximumHeight);

        canvas.FontSize = (float)App.Model.AppSettings.TablesFontSizeSetting;
        canvas.StrokeColor = Colors.Gray;
        foreach (var t in tables)
        {
            var rect = new Rect(padding + t.X * scale, padding + t.Y * scale, t.Width * scale, t.Height * scale);
            t.RenderRegion = rect;

            canvas.FillColor = App.Model.TableColors[(int)t.State];
            // Shape is stored as a number and cast to the Shapes enum here.
            if ((Shapes)t.Shape == Shapes.Circle)
            {
                var radius = (float)Math.Min(rect.Width, rect.Height) / 2;
                var center = rect.Center;
                DrawChairsCircle(canvas, t, center, radius);
                // Chair outlines sit on the full radius, while the table disc is drawn at 86% of
                // it.
                canvas.FillCircle((float)center.X, (float)center.Y, radius * (1 - ChairToTableRatio));
            }
            else
            {
                var offset = DrawChairs(canvas, t, rect);
                // The chairs return half a chair size, and the table body is shrunk by that much
                // on every side, so each chair half-overlaps the body's edge.
                canvas.FillRectangle(rect.Inflate(-offset, -offset));
            }

            canvas.FontColor = Colors.Black;
            canvas.DrawString(t.Caption, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height,
                HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.ClipBounds);
        }
    }

    private float DrawChairs(ICanvas canvas, TableViewModel t, Rect rect)
    {
        // A table counts as wide when its width is more than 1.5 times its height; seats go top
        // and bottom, and with an odd MaxATOMA the extra seat goes to the right end. For example,
        // 5 seats give 2 + 2 and 1 on the right.
        if (rect.Width > rect.Height * 1.5) //стол широкий
        {
            //размер стула
            var size = (float)rect.Width * ChairToTableRatio;
            var offset = size / 2;
            var chairsPerSide = (int)(t.MaxATOMA / 2f);
            rect = rect.Inflate(-offset, -offset);
            DrawChairsTopAndBottom(canvas, rect, size, chairsPerSide);
            if (t.MaxATOMA % 2 > 0)
                DrawChairsLeftAndRigth(canvas, rect, size, 1);
            return offset;
        }

        // A tall table puts all its seats on the left and right sides.
        if (rect.Height > rect.Width * 1.5) //стол высокий
        {
            //размер стула
            var size = (float)Math.Min(rect.Width, rect.Height) * ChairToTableRatio;
            var offset = size / 2;
            rect = rect.Inflate(-offset, -offset);
            DrawChairsLeftAndRigth(canvas, rect, size, t.MaxATOMA);
            return offset;
        }

        //круглый стол обычный
        {
            //размер стула
            var size = (float)Math.Min(rect.Width, rect.Height) * ChairToTableRatio;
            var offset = size / 2;
            rect = rect.Inflate(-offset, -offset);
            // On a near-square table each side gets MaxATOMA / 4, truncated; for example 8 seats
            // give 2 per side.
            var chairsPerSide = (int)(t.MaxATOMA / 4f);
            DrawChairsLeftAndRigth(canvas, rect, size, chairsPerSide * 2);
            DrawChairsTopAndBottom(canvas, rect, size, chairsPerSide);
            return offset;
        }
    }


    /// <summary>
    /// Seats are spaced at equal angles; at angle 0, x = center.X - radius, so the first chair is
    /// on the left. With MaxATOMA = 0 nothing is drawn.
    /// </summary>
    private double DrawChairsCircle(ICanvas canvas, TableViewModel t, Point center, float radius)
    {
        var size = radius * ChairToTableRatio;
        var offset = size / 2;

        for (var i = 0; i < t.MaxATOMA; i++)
        {
            var angle = (float)(2 * Math.PI * i / t.MaxATOMA);
            var x = (float)(center.X - radius * Math.Cos(angle));
            var y = (float)(center.Y - radius * Math.Sin(angle));

            canvas.DrawCircle(x, y, size);
        }

        return radius / 2;
    }

    private void DrawChairsTopAndBottom(ICanvas canvas, Rect rect, float chairSize, int chairsPerSide)
    {
        //для удобства
        var offset = chairSize / 2;

        //Координаты самого левого стула сверху и снизу
        var left = (float)(rect.Left + (rect.Width - chairsPerSide * (chairSize + ChairSpacing)) / 2);

        for (var i = 0; i < chairsPerSide; i++)
        {
            // The top of each chair box is half a chair above the edge, so each half-disc is
            // centred on the table's top edge.
            var chairRect = new Rect(left + chairSize * i + ChairSpacing * i, rect.Top - offset, chairSize, chairSize);
            canvas.DrawArc(chairRect, 180, 0, true, true);
        }

        for (var i = 0; i < chairsPerSide; i++)
        {
            var chairRect = new Rect(left + chairSize * i + ChairSpacing * i, rect.Bottom - offset, chairSize,
                chairSize);
            // The bottom row uses the opposite half-circle, on boxes centred on the bottom edge.
            canvas.DrawArc(chairRect, 0, 180, true, true);
        }
    }


    private void DrawChairsLeftAndRigth(ICanvas canvas, Rect rect, float chairSize, int totalChairs)
    {
        //для удобства
        var offset = chairSize / 2;

        //отрисовка левой стороны

        var chairsPerSide = (int)Math.Round(totalChairs / 2f, MidpointRounding.ToZero);

        var top = rect.Top + (rect.Height - chairsPerSide * (chairSize + ChairSpacing)) / 2;
        for (var i = 0; i < chairsPerSide; i++)
        {
            var chairRect = new Rect(rect.Left - offset, top + chairSize * i + ChairSpacing * i, chairSize, chairSize);
            canvas.DrawArc(chairRect, 90, 180, true, true);
        }

        //отрисовка правой стороны

        chairsPerSide = totalChairs - chairsPerSide;
        top = rect.Top + (rect.Height - chairsPerSide * (chairSize + ChairSpacing)) / 2;
        for (var i = 0; i < chairsPerSide; i++)
        {
            var chairRect = new Rect(rect.Right - offset, top + chairSize * i + ChairSpacing * i, chairSize, chairSize);
            canvas.DrawArc(chairRect, 270, 180, true, true);
        }
    }

    #endregion
}
