/*
 * A button that stands for one table: it holds a table id and a Shape, and raises a
 * property-change notification only when either value actually changes. It starts with zero
 * padding and a fixed text colour.
 */
namespace LanvaVel.Views;

public class TableControlView : Button
{
    private Shapes _shape;
    private int _tableId;

    public Shapes Shape
    {
        get => _shape;
        set
        {
            // Setting the same value again returns here, so bindings get no redundant
            // notification.
            if (_shape == value)
                return;
            _shape = value;
            OnPropertyChanged(nameof(Shape));
        }
    }

    public int TableID
    {
        get => _tableId;
        set
        {
            if (_tableId == value)
                return;
            _tableId = value;
            OnPropertyChanged(nameof(TableID));
        }
    }

    public TableControlView(int tableId)
    {
        Padding = 0;
        TableID = tableId;

        TextColor = Color.FromArgb("#333");
    }
}
