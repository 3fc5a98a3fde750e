/*
 * Lays out the items of a bound list as a grid of fixed-height cells painted on one GraphicsView
 * inside a ScrollView, and turns touches on that view into command calls. Setting DrawableType
 * creates the object that paints each cell. Setting Items scrolls to the top and either resizes
 * the GraphicsView to the grid's height or asks it to redraw. Draw stores the column width it
 * computes, and GetItemByPosition reuses that width, so taps map to items only after a draw. Touch
 * handling waits 200 ms to tell single, double and two-finger taps apart, then runs the commands
 * on the main thread.
 */
using System.Collections;
using System.Windows.Input;
using LanvaVel.Pages;

namespace LanvaVel.CustomControls;

public class CollectionViewDrawable : ContentView, IDrawable
{
    ScrollView scrollView;
    GraphicsView graphicsView;

    #region properties 
    /// <summary>
    /// Every new list goes through itemsChanged, which recomputes the view height, so replacing the
    /// list is what refreshes the grid.
    /// </summary>
    public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(IList), typeof(CollectionViewDrawable), null, BindingMode.OneWay, null, itemsChanged);
    public IList Items
    {
        get => (IList)GetValue(ItemsProperty);
        set
        {
            if (Object.Equals(Items, value))
                return;
            SetValue(ItemsProperty, value);
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// OneTime binding; typeChanged builds the cell painter from this type, and Draw paints nothing
    /// until it has been set.
    /// </summary>
    public static readonly BindableProperty DrawableTypeProperty = BindableProperty.Create(nameof(DrawableType), typeof(Type), typeof(CollectionViewDrawable), null, BindingMode.OneTime, null, typeChanged);
    public Type DrawableType
    {
        get => (Type)GetValue(DrawableTypeProperty);
        set
        {
            if (DrawableType == value)
                return;
            SetValue(DrawableTypeProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Row height in the same units as the canvas. It has no change callback, so a new value shows
    /// only at the next Items change or redraw.
    /// </summary>
    public static readonly BindableProperty ItemsHeightProperty = BindableProperty.Create(nameof(ItemsHeight), typeof(float), typeof(CollectionViewDrawable), 60f, BindingMode.OneTime);
    public float ItemsHeight
    {
        get => (float)GetValue(ItemsHeightProperty);
        set
        {
            if (ItemsHeight == value)
                return;
            SetValue(ItemsHeightProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Number of columns. Draw, GetItemByPosition and CalculateTotalHeight all divide by it, so it
    /// must be positive.
    /// </summary>
    public static readonly BindableProperty SpanProperty = BindableProperty.Create(nameof(Span), typeof(int), typeof(CollectionViewDrawable), 2);
    public int Span
    {
        get => (int)GetValue(SpanProperty);
        set
        {
            if (Span == value)
                return;
            SetValue(SpanProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Receives the tapped item itself, while TapCommand receives the CollectionViewDrawableTapArgs
    /// with the tap position; both run on each single tap.
    /// </summary>
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CollectionViewDrawable), null, BindingMode.OneWay);
    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set
        {
            if (Object.Equals(Command, value))
                return;
            SetValue(CommandProperty, value);
            OnPropertyChanged();
        }
    }
    public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(CollectionViewDrawable), null, BindingMode.OneWay);
    public ICommand TapCommand
    {
        get => (ICommand)GetValue(TapCommandProperty);
        set
        {
            if (Object.Equals(TapCommand, value))
                return;
            SetValue(TapCommandProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// When false, taps fire at once with no 200 ms wait, and DoubleTapCommand is never run.
    /// </summary>
    public static readonly BindableProperty EnableDoubleTapCommandProperty = BindableProperty.Create(nameof(EnableDoubleTap), typeof(bool), typeof(CollectionViewDrawable), false, BindingMode.OneWay);
    public bool EnableDoubleTap
    {
        get => (bool)GetValue(EnableDoubleTapCommandProperty);
        set
        {
            if (EnableDoubleTap == value)
                return;
            SetValue(EnableDoubleTapCommandProperty, value);
            OnPropertyChanged();
        }
    }
    public static readonly BindableProperty DoubleTapCommandProperty = BindableProperty.Create(nameof(DoubleTapCommand), typeof(ICommand), typeof(CollectionViewDrawable), null, BindingMode.OneWay);
    public ICommand DoubleTapCommand
    {
        get => (ICommand)GetValue(DoubleTapCommandProperty);
        set
        {
            if (Object.Equals(DoubleTapCommand, value))
                return;
            SetValue(DoubleTapCommandProperty, value);
            OnPropertyChanged();
        }
    }
    
    public static readonly BindableProperty EnableRightTapCommandProperty = BindableProperty.Create(nameof(EnableRightTap), typeof(bool), typeof(CollectionViewDrawable), false, BindingMode.OneWay);
    public bool EnableRightTap
    {
        get => (bool)GetValue(EnableRightTapCommandProperty);
        set
        {
            if (EnableRightTap == value)
                return;
            SetValue(EnableRightTapCommandProperty, value);
            OnPropertyChanged();
        }
    }
    public static readonly BindableProperty RightTapCommandProperty = BindableProperty.Create(nameof(RightTapCommand), typeof(ICommand), typeof(CollectionViewDrawable), null, BindingMode.OneWay);
    public ICommand RightTapCommand
    {
        get => (ICommand)GetValue(RightTapCommandProperty);
        set
        {
            if (Object.Equals(RightTapCommand, value))
                return;
            SetValue(RightTapCommandProperty, value);
            OnPropertyChanged();
        }
    }
    #endregion
    /// <summary>
    /// Cell painter created by typeChanged from DrawableType.
    /// </summary>
    ICollectionViewDrawable drawable;
    const float paddingAll = 3f;
    /// <summary>
    /// Column width from the last Draw; GetItemByPosition finds no item while it is still 0.
    /// </summary>
    float itemsWidth = 0;
    /// <summary>
    /// Time of a first tap still waiting to see whether a second one follows; null when none is
    /// pending.
    /// </summary>
    DateTime? lastTaped = null;
    public CollectionViewDrawable()
    {
        graphicsView = new GraphicsView
        {
            Drawable = this,
            VerticalOptions = LayoutOptions.Start,
        };
        graphicsView.EndInteraction += GraphicsView_EndInteraction;

        scrollView = new ScrollView
        {
            Content = graphicsView,
        };
        Content = scrollView;
    }
    /// <summary>
    /// Cell i sits in column i % Span and row i / Span, inset by paddingAll. Example: width 400 and
    /// Span 2 give itemsWidth 200; item 3 is drawn at (203, 63) with size 197 by 57 at the default
    /// 60 height. Null entries keep their cell but are skipped.
    /// </summary>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        if (Items == null || drawable == null)
            return;
        itemsWidth = dirtyRect.Width / Span;

        for (var i = 0; i < Items.Count; i++)
        {
            var x = ((i % Span) * itemsWidth) + paddingAll;
            var y = (i / Span) * ItemsHeight + paddingAll;
            if(Items[i] != null)    drawable.DrawItem(Items[i], canvas, x, y, itemsWidth - paddingAll, ItemsHeight - paddingAll);
        }
    }
    /// <summary>
    /// Set after a right tap in double-tap mode so that the next EndInteraction is dropped.
    /// </summary>
    bool ignoreNextTap = false;

    public void Invalidate()
    {
        graphicsView.Invalidate();
    }
    /// <summary>
    /// With double tap enabled, the first tap stores its time and waits 200 ms. A second tap inside
    /// that window clears lastTaped and runs DoubleTapCommand, and the waiting handler then sees
    /// lastTaped no longer equal to its own time and does nothing. If no second tap comes, the
    /// handler runs a right tap when two touches lie closer than one column width, and otherwise a
    /// normal tap.
    /// </summary>
    async void GraphicsView_EndInteraction(object sender, TouchEventArgs e)
    {
        if(ignoreNextTap)
        {
            ignoreNextTap = false;
            return;
        }
        // RightTapCommand alone does not pass this check; at least one of the other three commands
        // must be set.
        if (Command == null && this.TapCommand == null && this.DoubleTapCommand == null)
            return;
        if (!e.IsInsideBounds)
            return;
        var touch = e.Touches.FirstOrDefault();
        // An empty touch list yields PointF.Zero here, so a touch exactly at the origin is ignored
        // too.
        if(touch == PointF.Zero)
            return;
        var item = GetItemByPosition(touch.X, touch.Y);      
        if(item!= null)
        {
            if(EnableDoubleTap)
            {
                var now = DateTime.UtcNow;
                if(lastTaped == null || (now - lastTaped.Value).TotalMilliseconds > 200)
                {
                    lastTaped = now;
                    await Task.Delay(200);
                    if(lastTaped == now)
                    {
                        lastTaped =null;
                        if(e.Touches.Length == 2 && EnableRightTap && e.Touches[0].Distance(e.Touches[1]) < itemsWidth)
                        {
                            ignoreNextTap = true;
                            MainThread.BeginInvokeOnMainThread(()=>
                            {
                                RightTapCommand?.Execute(item.Item);
                            });
                        }
                        else
                        {
                            ExecuteTapCommand(item);
                        }
                    }
                }
                else
                {
                    lastTaped = null;
                    MainThread.BeginInvokeOnMainThread(()=>
                    {
                        DoubleTapCommand?.Execute(item.Item);
                    });
                }
            }
            else if(e.Touches.Length == 2 && EnableRightTap)
            {
                MainThread.BeginInvokeOnMainThread(()=>
                {
                    RightTapCommand?.Execute(item.Item);
                });
            }
            else
            {
                ExecuteTapCommand(item);
            }
        }


    }

    /// <summary>
    /// Both commands run in one main-thread callback, Command first.
    /// </summary>
    void ExecuteTapCommand(CollectionViewDrawableTapArgs item)
    {
        MainThread.BeginInvokeOnMainThread(()=>
        {
            Command?.Execute(item.Item);
            TapCommand?.Execute(item);
        });
    }

    /// <summary>
    /// Uses the same cell formula as Draw, so hit areas match the painted rectangles, and the
    /// padding gaps between cells hit nothing. Example: with itemsWidth 200, a tap at (250, 70)
    /// falls in item 3 at origin (203, 63), giving TapX 47 and TapY 7.
    /// </summary>
    CollectionViewDrawableTapArgs GetItemByPosition(float pointX, float pointY)
    {
        if (Items == null)
            return null;
        for (var i = 0; i < Items.Count; i++)
        {
            var x = ((i % Span) * itemsWidth) + paddingAll;
            var y = (i / Span) * ItemsHeight + paddingAll;
            if(pointX>= x && pointY >=y && pointX <= x+ itemsWidth - paddingAll && pointY <= y+ ItemsHeight - paddingAll)
                return new CollectionViewDrawableTapArgs()
                {
                    Item = Items[i],
                    TapX = pointX - x,
                    TapY = pointY - y,
                    ItemWidth = itemsWidth
                };
        }
        return null;
    }
    /// <summary>
    /// Full rows times the height, plus one more row for a partial last row. Example: 5 items, Span
    /// 2 and height 60 give 2 * 60 + 60 = 180.
    /// </summary>
    float CalculateTotalHeight()
    {
        if(Items == null)
            return 0;
        return ((Items.Count / Span) * ItemsHeight) + ItemsHeight;
    }
    /// <summary>
    /// When the height is unchanged, setting HeightRequest would change nothing, so a redraw is
    /// asked for directly instead.
    /// </summary>
    static void itemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if(bindable is not CollectionViewDrawable control)
            return;
        control.scrollView.ScrollToAsync(0, 0, false);
        var totalHeight = control.CalculateTotalHeight();
        if(totalHeight == control.graphicsView.HeightRequest)
        {
            control.graphicsView.Invalidate();
            return;
        }
        control.graphicsView.HeightRequest = totalHeight;
    }
    /// <summary>
    /// Activator needs a public parameterless constructor, and the type must implement
    /// ICollectionViewDrawable or the cast throws.
    /// </summary>
    static void typeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CollectionViewDrawable)bindable).drawable = (ICollectionViewDrawable)Activator.CreateInstance((Type)newValue);
    }
}
/// <summary>
/// Sent to TapCommand. TapX and TapY are measured from the cell's padded top-left corner, and
/// ItemWidth is the full column width without the padding taken off.
/// </summary>
public class CollectionViewDrawableTapArgs
{
    public object Item { get;set; }
    public float TapX { get; set; }
    public float TapY { get; set; }
    public float ItemWidth { get; set; }
}
