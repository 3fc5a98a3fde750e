using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.Json.Serialization;
using FenteTia.Bonus;
using PrisaRix.Hardware.Fiscal;

namespace FenteTia.Models;
public class KKModel {
	public int Id { get; set; }	
	public string KK { get; set; }	
	public string Descr { get; set; }	
	public int CurrentNo { get; set; }	
	public bool IsActive { get; set; }	
	public string Code { get; set; }	
	public int? CancelId { get; set; }	
	public bool IsCancel { get; set; }	
	public int? DefPayment { get; set; }	
	public int? CreditedbyId { get; set; }	
	public string Flags_Kk { get; set; }
	public string InvoiceType { get; set; }
}

public class PrintJob {
	public string Id { get; set; }
    public string MacAddr { get; set; }
    public int Port { get; set; }
    public string Type { get; set; }
    public byte[] Data { get; set; }	
      /// <summary>
      /// Keys are matched regardless of case, so bindings may differ in case from template names.
      /// </summary>
      [JsonConverter(typeof(CaseInsensitiveDictionaryJsonConverter))]
    public Dictionary<string, object> BindingData { get; set; }
}

public class FiscalJob {
	public string Id { get; set; }
	public DateTime IssuedAt { get; set; }
    public string MacAddr { get; set; }
    public int Port { get; set; }
    public string FiscalType { get; set; }
    public Receipt Receipt { get; set; }
}

public class TableStatus {
    public int TID { get; set; }
    public byte State { get; set; }
}


public class KReply
{
    public int ReplyCode {get;set;}

    /// <summary>
    /// Only 200 counts as success. Every other code, including other 2xx codes, is a failure.
    /// </summary>
    public bool IsReplyOK=>ReplyCode == 200;
    public string Err { get; set; }	
    public PrintJob[] PrintJobs { get; set; }
    public FiscalJob[] FiscalJobs { get; set; }
    public TableStatus[] TablesStatus { get; set; }
    public int StockRemainingSignature { get; set; }
	public string? GetResult () {
		return Err;
	}
	/// <summary>
	/// Err starts empty, not null, so GetResult returns an empty string on success unless Err is
	/// reassigned.
	/// </summary>
	public KReply () {
		Err = string.Empty;
	}
}

public class KStatus 
{
    public string Version {get;set;}
    public string MobileXVersion {get;set;}
    public string DeliverasVersion {get;set;}
};
    
	public class Languages
	{
		public int Id { get; set; }	
		public string Lang { get; set; }	
		public int PerigCol { get; set; }	
		public string ImagePath { get; set; }	
		public string Culture { get; set; }	
	}	

		public class LogarModel
{
	public int ID { get; set; }	
	public int? IdTRAP { get; set; }	
	public enumFREE LastFree { get; set; }	
	public enumFREE Free { get; set; }	
	public short ATOMA { get; set; }	
	public DateTime timeopen { get; set; }	
	public DateTime? timeclose { get; set; }	
	public int idSERVIT_OPEN { get; set; }	
	public int idSERVIT_Close { get; set; }	
	public ServiceTypes ServiceType { get; set; }	
	public bool WaitingConfirm { get; set; }	
	public string Guid { get; set; }	
	public int ypokat { get; set; }	
	public string SXOLIA { get; set; }	
	public int OrderNo { get; set; }	
	public int Idpelat { get; set; }	
	public string DEPA { get; set; }	
	public List<TranstrModel> TRANS { get; set; }	
	public decimal Total { get; set; }	
}

public class ModelChange
{
	public string Model { get; set; }	
	public DateTime LastChange { get; set; }	
	public string[] Keys { get; set; }	
}

public class MovePurposes
{
    public int Id { get; set; }
    public string Descr	{ get; set; }
    public bool Active	 { get; set; }
    public int MydataCode	 { get; set; }
}

public class MoveTableRequest
{
	public required int SourceTableId {get;set;}
	public required int DestinationTableId {get;set;}
}

public class MoveTableItemsRequest
{
	public required int DestinationTableId { get; set; }
	public required int[] OrderItemIds { get; set; }
}
public class OrderPrepareInfoModel
{
    public byte[] Apothema { get; set; }
    public string CurrentPriceList { get; set; }

}
public class OrderPrepareInfoRequest
{
	public ProgramType prog { get; set; }	
	public int idtrap { get; set; }	
	public int idPelat { get; set; }	
	public int idUser { get; set; }	
	public int idStation { get; set; }	
}
public class ParagExtraField {
	public int[] IdsConnected { get; set; }	
	public bool lPrint { get; set; }	
	public int OpenIfClosedAtoma { get; set; }	
	public string RoomName { get; set; }	
	public bool LOGARIASMOS { get; set; }	
	public bool lAskForYpoloipo { get; set; }	
	public string sHardwareId { get; set; }	
	public ProgramType TheProgramType { get; set; }	
	public CustomerCard PelCard { get; set; }	
	public SelectionBonus SelBonus { get; set; }	
	public string OrderGuid { get; set; }	
	public int? PelatId { get; set; }	
	public string OrderComments { get; set; }	
	public int? PricelistId { get; set; }        
	public bool SelfPrint { get; set; }	
}

public class ParagItemModel
{
	public int idAPOTH { get; set; }	
	public decimal sngPOSOT { get; set; }
	public ExtraModel[] Extras { get; set; }	
	public byte bYPO { get; set; }	
	public byte PIATO { get; set; }	
	public decimal EKPTOSH_100 { get; set; }
	public string guid { get; set; }	
	public decimal TIMHM { get; set; }	
	public string PERIG { get; set; }	
	public bool KERASMA { get; set; }	
	public short BonusBlock { get; set; }	
	public DateTime TheTime { get; set; }	
	public int idDiscount { get; set; }	
	public short PositionInList { get; set; }	
	public decimal AxiaEkpt { get; set; }
	public bool Deleted { get; set; }	
	public int? IdTRANS_TR { get; set; }	
	public bool IsMenu { get; set; }	
	/// <summary>
	/// -1 means no bonus is attached. 0 is not the default.
	/// </summary>
	public int IdBonus { get; set; } = -1;
	public ExtraInfo AfterSavedInfo { get; set; }	
	public IList<ParagItemModel> SubItems { get; set; }	
	public class ExtraInfo
    {
		public decimal sngFPA_100 { get; set; }
		public decimal sngFPA { get; set; }
		public decimal sngEKPTOSH_euro { get; set; }
		public decimal sngTELAXIA { get; set; }
    }
}

public class Payment {
	public int CardId { get; set; }	
	public decimal Amount { get; set; }	
	public string CardNumber { get; set; }	
	public string CardCustomerName { get; set; }	
	public bool IsPreloaded { get; set; }	
}

public struct PointF {
	public float X { get; set; }	
	public float Y { get; set; }	
	public bool IsEmpty { get; set; }	
}

public class PricelistService
{
    /// <summary>
    /// Choice order: a customer's group price list, else the table's (only when no customer is
    /// given), else the first enabled list in collection order that fits program, station, date
    /// range and time window, else the list with ColumnValue 1, else the first list. The priority
    /// field is not consulted, so callers must pre-sort. An empty, non-null list makes the final
    /// First() throw.
    /// </summary>
    public PricelistModel GetActivePricelist(IReadOnlyList<PricelistModel> allPricelist, int stationId, ProgramType program, FLATS? flat, Customer? customer)
    {
        if (allPricelist == null) return null;
        int? forcePricelistId = null;
        // A customer with no group price list blocks the table fallback, because the table branch
        // only runs when customer is null.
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
            // A forced id with no matching price list falls through to the normal schedule search
            // instead of failing.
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
                    // A null or empty station array means the list applies to every station.
                    if (pricelist.aStations?.Length > 0 == false || pricelist.aStations.Contains(stationId))
                    {
                        // DateTime.MinValue marks an unset start or end date, so that bound is
                        // skipped. Only the calendar date is compared, so both boundary days count
                        // as valid.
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
    /// Two windows are tried: one starting today at StartTime, and one that started yesterday and
    /// may run past midnight. Any parse failure on StartTime or ValidTime means not valid, never an
    /// exception.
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
            // Sunday is 0, so subtracting one gives -1, which wraps to Saturday.
            if ((int)prevDay < 0)
            {
                prevDay = DayOfWeek.Saturday;
            }
            if (ValidForDay(pr, prevDay) == false)
            {
                return false;//its not the valid day for pricelist.
            }
            DateTime StartTime = DateTime.Now.AddDays(-1);
            // This split runs before the null check, so a null StartTime throws and the catch
            // returns false. An empty StartTime keeps the start at the current time one day back.
            var hours = new List<string>(pr.StartTime.Split(':'));
            if (!string.IsNullOrEmpty(pr.StartTime))
            {
                if (hours.Count == 2)
                {
                    hours.Add("00");
                }

                // "HH:mm" is padded to "HH:mm:00" so that index 2 always exists.
                StartTime = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, int.Parse(hours[0]), int.Parse(hours[1]), int.Parse(hours[2]));
            }
            // ValidTime is a duration added to the start, not an end clock time. Its hours may be
            // 24 or more.
            hours = new List<string>(pr.ValidTime.Split(':'));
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
            return false;
        }
    }

    /// <summary>
    /// An empty StartTime means midnight today.
    /// </summary>
    private static DateTime GetTodayStartTime(PricelistModel pr)
    {
        DateTime today = DateTime.Now;
        if (string.IsNullOrEmpty(pr.StartTime))
            return new DateTime(today.Year, today.Month, today.Day);
        var split = new List<string>(pr.StartTime.Split(':'));
        if (split.Count == 2)
        {
            split.Add("00");
        }

        return new DateTime(today.Year, today.Month, today.Day, int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]));
    }

    /// <summary>
    /// An empty ValidTime makes the window run to the last millisecond of today.
    /// </summary>
    private static DateTime GetEndTime(PricelistModel pr)
    {
        if (string.IsNullOrEmpty(pr.ValidTime))
        {
            var today = DateTime.Now;
            return new DateTime(today.Year, today.Month, today.Day, 23, 59, 59, 999);
        }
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
    /// Any DayOfWeek value outside the seven named days yields false.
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


public class PricelistModel
{
    public int IdTimokat { get; set; }
    public string perig { get; set; }
    /// <summary>
    /// ColumnValue 1 marks the fallback list used when no schedule matches.
    /// </summary>
    public byte ColumnValue { get; set; }
    public DateTime StartDate { get; set; }
    public string StartTime { get; set; }
    public DateTime EndDate { get; set; }
    public string ValidTime { get; set; }
    public bool monday { get; set; }
    public bool tuesday { get; set; }
    public bool wednesday { get; set; }
    public bool thursday { get; set; }
    public bool friday { get; set; }
    public bool saturday { get; set; }
    public bool sunday { get; set; }
    public short priority { get; set; }
    public bool enabled { get; set; }
    /// <summary>
    /// Null or empty applies to all stations.
    /// </summary>
    public int[] aStations { get; set; }
    public bool AppRest { get; set; }
    public bool AppBar { get; set; }
    public bool AppDelivery { get; set; }
    public bool AppToGo { get; set; }
}

public class ProductAccessories
{
    public int ProductId { get; set; }
    public int AccessoryId { get; set; }
    public int Qnt { get; set; }
    public ProductModel Product { get; set; }
    public ProductModel Accessory { get; set; }
}

public class ProductLanguage
{
    public int Idapoth { get; set; }
    public int IdLang { get; set; }
    public string Descr { get; set; }
    public string ShortInfo { get; set; }
    public ProductModel Product { get; set; }
}

public class ProductMenuItem
{
    public int Id { get; set; }
    public int IdGroup { get; set; }
    public int? IdApoth { get; set; }
    public int? IdOmada { get; set; }
    public bool IsNegation { get; set; }
}
public class ProductMenuGroup
{
    public int IdGroup { get; set; }
    public int IdApothMenu { get; set; }
    public decimal Quantity { get; set; }
    public List<ProductMenuItem> Items { get; set; }
};
