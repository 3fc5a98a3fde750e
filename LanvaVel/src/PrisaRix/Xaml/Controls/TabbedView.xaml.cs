/*
 * A tab control: a strip of tabs (fixed-width star columns or a horizontal scrolling list) sits
 * above the selected tab's content, or below it on iOS. The constructor builds the UI once on the
 * dispatcher after the tabs have been filled in. Tapping or swiping a tab changes SelectedItem.
 * Its change callback builds the tab's view on first use, slides the content panel, updates the
 * IsSelected flags, syncs SelectedIndex and runs SelectionChangedCommand. SelectedIndex feeds back
 * through its own callback into SelectedItem, so either property can drive the selection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace PrisaRix.Xaml.Controls;

/// <summary>
/// Child elements declared inside this control in XAML go into the Tabs list.
/// </summary>
[ContentProperty(nameof(Tabs))]
public class TabbedView : ContentView
{

    public List<TabItem> Tabs
    {
        get => (List<TabItem>)GetValue(TabsProperty);
        set {

            if (object.Equals(this.Tabs, value))
                return;

            this.SetValue(TabsProperty, value);
            // The swipe commands are new instances on every read, so this notification makes
            // bindings fetch fresh ones.
            this.OnPropertyChanged(nameof(SwipeLeftCommand));
            this.OnPropertyChanged(nameof(SwipeRigthCommand));
            OnPropertyChanged();
        }
    }

    public bool IsTabsScrollable
    {
        get => (bool)GetValue(IsTabsScrollableProperty);
        set {

            if (this.IsTabsScrollable == value)
                return;

            this.SetValue(IsTabsScrollableProperty, value);
            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Width given to each tab only in scrollable mode; fixed mode splits the width equally
    /// instead.
    /// </summary>
    public double TabsWidth
    {
        get => (double)GetValue(TabsWidthProperty);
        set {

            if (this.TabsWidth == value)
                return;

            this.SetValue(TabsWidthProperty, value);
            this.OnPropertyChanged();
        }
    }

    public TabItem SelectedItem
    {
        get => (TabItem)GetValue(SelectedItemProperty);
        set {
            if (object.Equals(this.SelectedItem, value))
                return;

            SetValue(SelectedItemProperty, value);
            this.OnPropertyChanged(nameof(SwipeLeftCommand));
            this.OnPropertyChanged(nameof(SwipeRigthCommand));
            OnPropertyChanged();
        }
    }

    public Color TabsBackground
    {
        get => (Color)GetValue(TabsBackgroundProperty);
        set {
            if (object.Equals(this.TabsBackground, value))
                return;

            this.SetValue(TabsBackgroundProperty, value);
            OnPropertyChanged();
        }
    }

    public Color SelectedIndicatorColor
    {
        get => (Color)GetValue(SelectedIndicatorColorProperty);
        set {
            if (object.Equals(this.SelectedIndicatorColor, value))
                return;

            this.SetValue(SelectedIndicatorColorProperty, value);
            OnPropertyChanged();
        }
    }

    public TabType TabType
    {
        get => (TabType)GetValue(TabTypeProperty);
        set {
            if (this.TabType == value)
                return;

            this.SetValue(TabTypeProperty, value);
            OnPropertyChanged();
        }
    }

    public bool IsAnimationEnabled
    {
        get => (bool)GetValue(IsAnimationEnabledProperty);
        set {
            if (this.IsAnimationEnabled == value)
                return;

            this.SetValue(IsAnimationEnabledProperty, value);
            OnPropertyChanged();
        }
    }

    public bool IsSwipeEnabled
    {
        get => (bool)GetValue(IsSwipeEnabledProperty);
        set {
            if (this.IsSwipeEnabled == value)
                return;

            this.SetValue(IsSwipeEnabledProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Defaults to -1 and binds two-way; the change callback turns it into a SelectedItem, clamped
    /// into range.
    /// </summary>
    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set {
            if (this.SelectedIndex == value)
                return;

            this.SetValue(SelectedIndexProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Executed with a null parameter after every handled selection change.
    /// </summary>
    public Command? SelectionChangedCommand
    {
        get => (Command?)GetValue(SelectionChangedCommandProperty);
        set {
            if (object.Equals(this.SelectionChangedCommand, value))
                return;

            this.SetValue(SelectionChangedCommandProperty, value);
            OnPropertyChanged();
        }

    }

    /// <summary>
    /// The panel that hosts the selected tab's view; it stays null until CreateUI runs, and both
    /// change callbacks check for that.
    /// </summary>
    ContentView? currentView;
    /// <summary>
    /// Holds the tab views built in fixed (non-scrollable) mode, one per tab in order.
    /// </summary>
    List<View> l = new List<View> { };

    public TabbedView()
    {

        // Starts with an empty list so that XAML child elements have something to be added into.
        Tabs = [];

        // The UI is built off the constructor so that properties and child tabs set after
        // construction are already present when CreateUI reads them.
        Task.Factory.StartNew(async () =>
        {
           
            await Task.Delay(1);

            // Waits up to three extra 200 ms rounds (about 600 ms) for tabs to appear, then builds
            // the UI anyway.
            if (Tabs.Count == 0)
                await Task.Delay(200);

            if (Tabs.Count == 0)
                await Task.Delay(200);

            if (Tabs.Count == 0)
                await Task.Delay(200);

            // The controls must be created on the UI thread, so the build is dispatched there.
            this.Dispatcher.Dispatch(() =>
            {
                this.Content = this.CreateUI();
                // With no preselected item the first tab is chosen, which runs
                // selectedItemChanged. A preselected item only needs its view shown, because its
                // callback ran before currentView existed.
                if (SelectedItem == null
                    && Tabs.Count > 0)
                    SelectedItem = Tabs[0];
                else if (SelectedItem != null)
                    currentView!.Content = SelectedItem.view;
            });

        }).Wait();
    }

    /// <summary>
    /// Reads the layout options once, so later changes to IsTabsScrollable, TabType, TabsWidth or
    /// the colors do not rebuild the layout.
    /// </summary>
    private View CreateUI()
    {

        int topTab, content;
        var mainGrid = new Grid();
        var mainGridRows = new RowDefinitionCollection();

        // On iOS the tab strip is a 50-unit bottom row under the content. Elsewhere it is a
        // 60-unit top row over it. topTab and content hold the chosen row indexes.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            mainGridRows.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGridRows.Add(new RowDefinition { Height = new GridLength(50) });
            topTab = 1;
            content = 0;
        }
        else
        {
            mainGridRows.Add(new RowDefinition { Height = new GridLength(60) });
            mainGridRows.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            topTab = 0;
            content = 1;
        }

        mainGrid.RowDefinitions = mainGridRows;


        if (this.IsTabsScrollable)
        {
            // The CollectionView builds one tab per item from the template, and each tab takes its
            // item as BindingContext. Snapping aligns a tab to the start edge after scrolling.
            var tabs = new CollectionView
            {
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { SnapPointsType = SnapPointsType.MandatorySingle, SnapPointsAlignment = SnapPointsAlignment.Start },
                ItemsSource = this.Tabs,
                BackgroundColor = this.TabsBackground,
                ItemTemplate = new DataTemplate(() =>
                {

                    var v = CreateIconTab();
                    v.WidthRequest = TabsWidth;
                    return v;

                }),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };

            mainGrid.Add(tabs, 0, topTab);

        }
        else
        {

            var tabsGrid = new Grid()
            {
                BackgroundColor = this.TabsBackground
            };

            var columnDefinitions = new ColumnDefinitionCollection();

            // One equal star column per tab: with 4 tabs, each column gets a quarter of the width.
            foreach (var item in Tabs)
            {
                columnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            tabsGrid.ColumnDefinitions = columnDefinitions;


            int i = 0;

            foreach (var item in Tabs)
            {
                var tab = CreateIconTab();
                tabsGrid.Add(tab, i++, 0);
                l.Add(tab);
                // The tab's bindings (Title, Icon, IsSelected) and its tap parameter resolve
                // against this TabItem.
                tab.BindingContext = item;
            }

            mainGrid.Add(tabsGrid, 0, topTab);
        }

        // Every selection change swaps and animates this panel's Content.
        currentView = new ContentView();

        mainGrid.Add(currentView, 0, content);

        // The gestures sit on the whole grid, so swipes over the tab strip count as well as swipes
        // over the content.
        if (IsSwipeEnabled)
        {
            var leftSwipe = new SwipeGestureRecognizer()
            {
                Direction = SwipeDirection.Left,
                Command = SwipeLeftCommand

            };
            var rigthSwipe = new SwipeGestureRecognizer()
            {
                Direction = SwipeDirection.Right,
                Command = SwipeRigthCommand
            };

            mainGrid.GestureRecognizers.Add(leftSwipe);
            mainGrid.GestureRecognizers.Add(rigthSwipe);
        }

        return mainGrid;
    }

    /// <summary>
    /// Builds one tab's visuals and expects its BindingContext to be a TabItem. A TabType that
    /// matches no branch gives an empty grid that still responds to taps.
    /// </summary>
    private View CreateIconTab()
    {
        var grid = new Grid();

        grid.BackgroundColor = Colors.Transparent;

        // A 2-unit bar at the bottom edge of the tab; its visibility follows the item's
        // IsSelected.
        var selectedIndicator = new BoxView
        {
            VerticalOptions = LayoutOptions.End,
            BackgroundColor = SelectedIndicatorColor,
            HeightRequest = 2
        };

        selectedIndicator.SetBinding(View.IsVisibleProperty, "IsSelected");

        // TextWithIcon splits the tab into two equal rows: icon on top, title below, and the
        // indicator in the title row.
        if (this.TabType == TabType.TextWithIcon)
        {
            var r2 = new RowDefinitionCollection(
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });

            grid.RowDefinitions = r2;

            Label p = new Label
            {
                BackgroundColor = Colors.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            p.SetBinding(Label.TextProperty, "Title");


            grid.Add(p, 0, 1);

            Label icon = new Label
            {
                FontFamily = "FontAwesome",
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Colors.Transparent
            };

            icon.SetBinding(Label.TextProperty, "Icon");

            grid.Add(icon, 0, 0);

            grid.Add(selectedIndicator, 0, 1);
        }
        else if (this.TabType == TabType.TextOnly)
        {
            var lbl = new Label
            {
                BackgroundColor = Colors.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            lbl.SetBinding(Label.TextProperty, "Title");

            grid.Add(lbl, 0, 0);

            grid.Add(selectedIndicator, 0, 0);
        }
        else if (this.TabType == TabType.IconOnly)
        {

            Label icon = new Label
            {
                FontFamily = "FontAwesome",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Colors.Transparent
            };

            icon.SetBinding(Label.TextProperty, "Icon");

            grid.Add(icon, 0, 0);

            grid.Add(selectedIndicator, 0, 0);
        }

        var tap = new TapGestureRecognizer
        {
            Command = TabCommand,
        };
        // "." binds the parameter to the BindingContext itself, so TabCommand receives the tab's
        // TabItem.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        grid.GestureRecognizers.Add(tap);
        return grid;
    }

    /// <summary>
    /// Ignores any parameter that is not a TabItem.
    /// </summary>
    public Command TabCommand => new Command(o => {

        TabItem? tabItem = o as TabItem;

        if (tabItem != null)
        {
            this.SelectedItem = tabItem;
        }
    });

    /// <summary>
    /// A left swipe moves to the next tab and stops at the last one. With 3 tabs and index 2
    /// selected, index becomes 3, which is not below Count, so nothing changes.
    /// </summary>
    public Command SwipeLeftCommand => new Command(() => {

        if (SelectedItem != null)
        {
            var index = Tabs.IndexOf(SelectedItem);

            index++;

            if (Tabs.Count > index)
            {
                SelectedItem = Tabs[index];
            }
        }
    });

    /// <summary>
    /// A right swipe moves to the previous tab and stops at the first: from index 0 the index
    /// becomes -1 and nothing changes.
    /// </summary>
    public Command SwipeRigthCommand => new Command(() => {

        if (SelectedItem != null)
        {
            var index = Tabs.IndexOf(SelectedItem);

            index--;

            if (index > -1)
            {
                SelectedItem = Tabs[index];
            }
        }
    });

    public static BindableProperty TabsProperty =
    BindableProperty.Create(nameof(Tabs), typeof(List<TabItem>), typeof(TabbedView));

    public static BindableProperty IsTabsScrollableProperty =
    BindableProperty.Create(nameof(IsTabsScrollable), typeof(bool), typeof(TabbedView), false, BindingMode.OneTime);

    public static BindableProperty TabsWidthProperty =
    BindableProperty.Create(nameof(TabsWidth), typeof(double), typeof(TabbedView), 0.0d);

    public static BindableProperty SelectedItemProperty =
    BindableProperty.Create(nameof(SelectedItem), typeof(TabItem), typeof(TabbedView), null, propertyChanged: selectedItemChanged);

    public static BindableProperty TabsBackgroundProperty =
    BindableProperty.Create(nameof(TabsBackground), typeof(Color), typeof(TabbedView), Colors.LightGray);

    public static BindableProperty SelectedIndicatorColorProperty =
    BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(TabbedView), Colors.Red);

    /// <summary>
    /// Change callbacks run when the stored value actually changes. They run for XAML bindings as
    /// well, which call SetValue directly and skip the CLR setters above.
    /// </summary>
    public static BindableProperty SelectedIndexProperty =
    BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabbedView), -1, BindingMode.TwoWay, propertyChanged: selectedIndexChanged);

    public static BindableProperty SelectionChangedCommandProperty =
    BindableProperty.Create(nameof(SelectionChangedCommand), typeof(Command), typeof(TabbedView), null, BindingMode.OneTime);

    public static BindableProperty TabTypeProperty =
    BindableProperty.Create(nameof(TabType), typeof(TabType), typeof(TabbedView), TabType.TextOnly, BindingMode.OneTime);

    public static BindableProperty IsAnimationEnabledProperty =
    BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(TabItem), true, BindingMode.OneTime);

    public static BindableProperty IsSwipeEnabledProperty =
    BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(TabItem), true, BindingMode.OneTime);

    /// <summary>
    /// Clamps the new index into 0..Count-1 (with 3 tabs, 7 becomes 2 and -5 becomes 0) and selects
    /// that tab. It does nothing before the UI exists.
    /// </summary>
    static void selectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
    {

        var tabbedView = bindable as TabbedView;


        if (tabbedView.currentView == null)
            return;

        var index = (int)newValue;

        if (index < 0)
            index = 0;

        if (index >= tabbedView.Tabs.Count)
            index = tabbedView.Tabs.Count - 1;

        // When SelectedItem already holds this tab, its setter returns early, which ends the round
        // trip started in selectedItemChanged.
        tabbedView.SelectedItem = tabbedView.Tabs[index];
    }

    /// <summary>
    /// async void: everything after the first await (IsSelected flags, SelectedIndex, the command)
    /// runs only when the slide animation finishes.
    /// </summary>
    async static void selectedItemChanged(BindableObject bindable, object oldValue, object newValue)
    {

        TabbedView tabbedView = bindable as TabbedView;

        var newTabItem = newValue as TabItem;

        if (newTabItem != null)
        {
            // Each tab's view is created from its template once, on first selection, and reused on
            // later selections.
            if (newTabItem.view == null && newTabItem.Content != null)
                newTabItem.view = (View)newTabItem.Content.CreateContent();

            int? oldIndex = null;
            TabItem? oldTabItem = null;

            if (oldValue != null)
            {
                oldTabItem = oldValue as TabItem;
                oldIndex = tabbedView.Tabs.IndexOf(oldTabItem);
            }

            // Without a previous item, or before the UI exists, there is no animation; the view is
            // only swapped in if the panel exists.
            if (oldIndex != null && tabbedView.currentView != null)
            {
                // When moving forward the panel slides out to the left and the new view comes in
                // from the right, and the reverse when moving back. With Width 400, going from
                // index 1 to 2 moves the panel to -400 over 100 ms, jumps it to +400, swaps the
                // content, then slides it to 0.
                if (tabbedView.Tabs.IndexOf(newTabItem) > oldIndex)
                {

                    if (tabbedView.IsAnimationEnabled)
                    {
                        await tabbedView.currentView.TranslateTo(tabbedView.Width * -1, 0, 100);
                        tabbedView.currentView.TranslationX = tabbedView.Width;
                    }

                    tabbedView.currentView.Content = newTabItem.view;
                }
                else
                {

                    if (tabbedView.IsAnimationEnabled)
                    {
                        await tabbedView.currentView.TranslateTo(tabbedView.Width, 0, 100);
                        tabbedView.currentView.TranslationX = tabbedView.Width * -1;
                    }

                    tabbedView.currentView.Content = newTabItem.view;
                }

                if (tabbedView.IsAnimationEnabled)
                {
                    await tabbedView.currentView.TranslateTo(0, 0, 100);
                }
            }
            else if (tabbedView.currentView != null)
            {
                tabbedView.currentView.Content = newTabItem.view;
            }

            // Clears the old tab's flag and sets the new one's, so only one tab shows its
            // indicator.
            if (oldTabItem != null)
                oldTabItem.IsSelected = false;

            newTabItem.IsSelected = true;
        }
        else
        {

            // Clearing the selection picks the first tab again, which re-enters this callback.
            if (tabbedView.Tabs.Count > 0)
            {
                tabbedView.SelectedItem = tabbedView.Tabs[0];
            }
        }

        // Keeps SelectedIndex in step with the item. Its callback resolves to the same item, which
        // the SelectedItem setter ignores.
        tabbedView.SelectedIndex = tabbedView.Tabs.IndexOf(tabbedView.SelectedItem);
        tabbedView.SelectionChangedCommand?.Execute(null);
    }
}
