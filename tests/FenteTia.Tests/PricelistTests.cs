using FenteTia.Common.Helpers;
using FenteTia.Models;

namespace FenteTia.Tests;

public class PricelistTests
{
    // Enabled for every program, station and day, from an hour ago for two hours.
    static PricelistModel List(int id, byte column, Action<PricelistModel> change = null)
    {
        var p = new PricelistModel
        {
            IdTimokat = id, ColumnValue = column, enabled = true, AppRest = true, AppBar = true, AppDelivery = true, AppToGo = true,
            monday = true, tuesday = true, wednesday = true, thursday = true, friday = true, saturday = true, sunday = true,
            StartTime = DateTime.Now.AddHours(-1).ToString("HH:mm"), ValidTime = "02:00"
        };
        change?.Invoke(p);
        return p;
    }

    /// <summary>
    /// List 1 is disabled and placed first. A result of 1 therefore means the candidate was
    /// rejected and the first list came back.
    /// </summary>
    static int Active(PricelistModel candidate, int station = 1, ProgramType program = ProgramType.Restaurant, FLATS flat = null, Customer customer = null) =>
        PricelistHelper.GetActivePricelist(new[] { List(1, 1, p => p.enabled = false), candidate }, station, program, flat, customer).IdTimokat;

    [Fact]
    public void CustomerGroupThenFloorForceTheList()
    {
        var all = new[] { List(1, 1), List(2, 2), List(3, 3, p => p.enabled = false) };
        var flat = new FLATS { Id = 1, Timokatid = 2 };
        // The customer's group wins over the floor, even though list 3 is disabled.
        Assert.Equal(3, PricelistHelper.GetActivePricelist(all, 1, ProgramType.Restaurant, flat, new Customer { Group = new CustomerGroups { IdTimokat = 3 } }).IdTimokat);
        Assert.Equal(2, PricelistHelper.GetActivePricelist(all, 1, ProgramType.Restaurant, flat).IdTimokat);
        // With neither a floor nor a customer, the first of the two enabled lists is returned.
        Assert.Equal(1, PricelistHelper.GetActivePricelist(all, 1).IdTimokat);
    }

    [Fact]
    public void ScheduleSelectsByProgramStationDayAndTime()
    {
        Assert.Equal(2, Active(List(2, 2)));
        // Program: a take-away list serves the take-away programs only.
        var togo = List(2, 2, p => { p.AppRest = false; p.AppBar = false; p.AppDelivery = false; });
        // FastRetail is served by the take-away list, with every other program flag off.
        Assert.Equal(2, Active(togo, program: ProgramType.FastRetail));
        Assert.Equal(1, Active(togo, program: ProgramType.Restaurant));
        // Station.
        Assert.Equal(2, Active(List(2, 2, p => p.aStations = new[] { 1, 3 })));
        // A list with a station list is used only on the stations it names.
        Assert.Equal(1, Active(List(2, 2, p => p.aStations = new[] { 3 })));
        // Day: only tomorrow's weekday.
        var tomorrow = DateTime.Now.AddDays(1).DayOfWeek;
        Assert.Equal(1, Active(List(2, 2, p => { foreach (var d in Enum.GetValues<DayOfWeek>()) if (d != tomorrow) SetDay(p, d, false); })));
        // Time: starts in an hour; a window from yesterday evening that runs past midnight.
        Assert.Equal(1, Active(List(2, 2, p => p.StartTime = DateTime.Now.AddHours(1).ToString("HH:mm"))));
        Assert.Equal(2, Active(List(2, 2, p => { p.StartTime = DateTime.Now.AddHours(1).ToString("HH:mm"); p.ValidTime = "24:00"; })));
        // Dates.
        Assert.Equal(1, Active(List(2, 2, p => p.EndDate = DateTime.Now.AddDays(-1))));
    }

    static void SetDay(PricelistModel p, DayOfWeek day, bool on)
    {
        switch (day)
        {
            case DayOfWeek.Monday: p.monday = on; break;
            case DayOfWeek.Tuesday: p.tuesday = on; break;
            case DayOfWeek.Wednesday: p.wednesday = on; break;
            case DayOfWeek.Thursday: p.thursday = on; break;
            case DayOfWeek.Friday: p.friday = on; break;
            case DayOfWeek.Saturday: p.saturday = on; break;
            case DayOfWeek.Sunday: p.sunday = on; break;
        }
    }
}
