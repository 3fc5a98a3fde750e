/*
 * Chooses the price list that applies to a station, program and moment. A price list forced by the
 * customer's group, or else by the floor, wins when it is in the list. Otherwise the first enabled
 * list, in enumeration order, that fits the program, station, date range, weekday and hours is
 * taken. Failing that, the list with ColumnValue 1 is returned, else the first list. Every time
 * check reads DateTime.Now afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteTia.Models;

namespace FenteTia.Common.Helpers;

public static class PricelistHelper
{
    public static PricelistModel GetActivePricelist(IEnumerable<PricelistModel> allPricelist, int stationId, ProgramType program = ProgramType.Restaurant, FLATS? flat = null, Customer? customer = null)
    {
        if (allPricelist == null) return null;
        int? forcePricelistId = null;
        // A customer always decides the forced id: if its group has no IdTimokat, the floor's
        // Timokatid is not consulted.
        if (customer != null)
        {
            if (customer.Group?.IdTimokat != null)
            {
                forcePricelistId = customer.Group.IdTimokat;
            }
        }
        else if (flat?.Timokatid > 0)
        {
            forcePricelistId = flat.Timokatid;
        }
        if (forcePricelistId != null)
        {
            // A forced id that matches no list is ignored, and the normal search below runs.
            var getForcedPricelist = allPricelist.Where(pr => pr.IdTimokat == forcePricelistId.Value).FirstOrDefault();
            if (getForcedPricelist != null)
                return getForcedPricelist;
        }
        foreach (PricelistModel pricelist in allPricelist)
        {
            if (pricelist.enabled)
            {
                var isTypeStationValid = IsPricelistValidForProgram(pricelist, program);
                if (isTypeStationValid)
                {
                    // A null or empty aStations means the list is valid at every station.
                    if (pricelist.aStations?.Length > 0 == false || pricelist.aStations.Contains(stationId))
                    {
                        // DateTime.MinValue means no bound. Only the date parts are compared, so
                        // the whole of EndDate's day still counts.
                        if (pricelist.StartDate > DateTime.MinValue)
                        {
                            if (pricelist.StartDate.Date > DateTime.Now.Date)
                                continue;
                        }
                        if (pricelist.EndDate > DateTime.MinValue)
                        {
                            if (pricelist.EndDate.Date < DateTime.Now.Date)
                                continue;
                        }
                        if (IsTimewiseValid(pricelist))
                            return pricelist;
                    }
                }
            }
        }
        // Fallback when nothing fits. On an empty, non-null collection, First() throws
        // InvalidOperationException.
        var retPricelist = allPricelist.Where(p => p.ColumnValue == 1).FirstOrDefault();
        if (retPricelist == null)
            return allPricelist.First();
        
        return retPricelist;
    }

    private static bool IsPricelistValidForProgram(PricelistModel pricelist, ProgramType prog)
    {
        return prog switch
        {
            ProgramType.Restaurant => pricelist.AppRest,
            ProgramType.BAR => pricelist.AppBar,
            ProgramType.Delivery => pricelist.AppDelivery,
            ProgramType.TakeAway => pricelist.AppToGo,
            _ => false
        };
    }
    /// <summary>
    /// True if now lies in today's window [StartTime, StartTime + ValidTime) on an enabled weekday,
    /// or in a window opened yesterday that runs past midnight. Example: StartTime "22:00",
    /// ValidTime "4:00", yesterday enabled, now 01:00: the start is yesterday 22:00, the end today
    /// 02:00, so the result is true.
    /// </summary>
    public static bool IsTimewiseValid(PricelistModel pr)
    {
        try
        {
            //case that validtime is included for the same day ie from 16:00 until 18:00
            if (DateTime.Now > GetTodayStartTime(pr) && ValidForDay(pr, DateTime.Now.DayOfWeek) && DateTime.Now < GetEndTime(pr))
            {
                return true; //koitwntas ama ehei arxisei h wra tou timokatalogou, kai briskomaste mesa ston xrono 
            }

            //case that validtime is included for the whole interval from startdate adding hourly. ie from 16:20:30 until 01:35 for 10/07 to 11		        
            DayOfWeek prevDay = (DayOfWeek)(((int)DateTime.Now.DayOfWeek) - 1);
            // Sunday is 0, so subtracting one gives -1; the wrap maps it to Saturday.
            if ((int)prevDay < 0)
            {
                prevDay = DayOfWeek.Saturday;
            }
            if (ValidForDay(pr, prevDay) == false)
            {
                return false;//its not the valid day for pricelist.
            }
            DateTime StartTime = DateTime.Now.AddDays(-1);
            var hours = new List<string>(pr.StartTime.Split(':'));
            if (!string.IsNullOrEmpty(pr.StartTime))
            {
                // A "HH:mm" start gets "00" seconds so that three parts can be parsed.
                if (hours.Count == 2)
                {
                    hours.Add("00");
                }

                StartTime = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, int.Parse(hours[0]), int.Parse(hours[1]), int.Parse(hours[2]));
            }
            hours = new List<string>(pr.ValidTime.Split(':'));
            // ValidTime is a duration, "H:mm" or "H:mm:ss", added to the start; its hours may pass
            // 24.
            DateTime EndTime = StartTime.AddHours(int.Parse(hours[0]));
            EndTime = EndTime.AddMinutes(int.Parse(hours[1]));
            if (hours.Count > 2)
            {
                EndTime = EndTime.AddSeconds(int.Parse(hours[2]));
            }

            return EndTime > DateTime.Now;
        }
        catch (Exception)
        {
            // Any malformed time text makes the list count as not valid now.
            return false;
        }
    }

    private static DateTime GetTodayStartTime(PricelistModel pr)
    {
        DateTime today = DateTime.Now;
        // An empty StartTime means the window opens at today's midnight.
        if (string.IsNullOrEmpty(pr.StartTime))
            return new DateTime(today.Year, today.Month, today.Day);
        var split = new List<string>(pr.StartTime.Split(':'));
        if (split.Count == 2)
        {
            split.Add("00");
        }

        return new DateTime(today.Year, today.Month, today.Day, int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]));
    }

    private static DateTime GetEndTime(PricelistModel pr)
    {
        // With no ValidTime, the window lasts until the last millisecond of today.
        if (string.IsNullOrEmpty(pr.ValidTime))
        {
            var today = DateTime.Now;
            return new DateTime(today.Year, today.Month, today.Day, 23, 59, 59, 999);
        }
        // The end is today's start plus the duration, so it may fall tomorrow; the first check
        // then covers today's part of a window crossing midnight.
        DateTime todayStart = GetTodayStartTime(pr);
        string[] tmp = pr.ValidTime.Split(':');
        todayStart = todayStart.AddHours(int.Parse(tmp[0]));
        todayStart = todayStart.AddMinutes(int.Parse(tmp[1]));
        if (tmp.Length > 2)
        {
            todayStart = todayStart.AddSeconds(int.Parse(tmp[2]));
        }

        return todayStart;
    }

    /// <summary>
    /// Maps a weekday to the list's matching flag; any value outside the seven days gives false.
    /// </summary>
    public static bool ValidForDay(PricelistModel pr, DayOfWeek day)
    {
        if (day == DayOfWeek.Monday)
            return pr.monday;
        if (day == DayOfWeek.Tuesday)
            return pr.tuesday;
        if (day == DayOfWeek.Wednesday)
            return pr.wednesday;
        if (day == DayOfWeek.Thursday)
            return pr.thursday;
        if (day == DayOfWeek.Friday)
            return pr.friday;
        if (day == DayOfWeek.Saturday)
            return pr.saturday;
        if (day == DayOfWeek.Sunday)
            return pr.sunday;
        return false;
    }
}
