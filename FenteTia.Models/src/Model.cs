/*
 * Defines the data shapes the program passes around: code-series and pricelist rows, table, order
 * and product records, print and fiscal jobs, and the KReply envelope. Most types hold only
 * auto-properties with no defaults. KReply is the one with behaviour: it derives success from its
 * numeric reply code and starts with an empty error string. One reply can bundle PrintJob and
 * FiscalJob arrays with table states, so a single response may carry work for printers, fiscal
 * devices and table displays together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.Json.Serialization;
using PrisaRix.Hardware.Fiscal;

namespace FenteTia.Models;
/// <summary>
/// CancelId, DefPayment and CreditedbyId are nullable, so a row can lack any of these links, while
/// Flags_Kk and InvoiceType stay raw strings.
/// </summary>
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

/// <summary>
/// The target device is addressed by MacAddr plus Port, and Data carries the payload as raw bytes.
/// </summary>
public class PrintJob {
	public string Id { get; set; }
    public string MacAddr { get; set; }
    public int Port { get; set; }
    public string Type { get; set; }
    public byte[] Data { get; set; }	
      /// <summary>
      /// Values are typed object, so consumers must inspect or cast each entry. The attached
      /// CaseInsensitiveDictionaryJsonConverter governs how this one property is read and written
      /// as JSON.
      /// </summary>
      [JsonConverter(typeof(CaseInsensitiveDictionaryJsonConverter))]
    public Dictionary<string, object> BindingData { get; set; }
}

/// <summary>
/// Like PrintJob it targets a device by MacAddr and Port. Instead of raw bytes it carries a Receipt
/// from PrisaRix.Hardware.Fiscal and the time it was issued.
/// </summary>
public class FiscalJob {
	public string Id { get; set; }
	public DateTime IssuedAt { get; set; }
    public string MacAddr { get; set; }
    public int Port { get; set; }
    public string FiscalType { get; set; }
    public Receipt Receipt { get; set; }
}

/// <summary>
/// A single byte of state per table id; nothing here limits which byte values are allowed.
/// </summary>
public class TableStatus {
    public int TID { get; set; }
    public byte State { get; set; }
}


/// <summary>
/// Base reply envelope; IssueReceiptResponse derives from it, so every field here also appears on
/// receipt replies.
/// </summary>
public class KReply
{
    public int ReplyCode {get;set;}

    /// <summary>
    /// Only exactly 200 counts as success. For example, 201 or the unset default 0 both give false,
    /// so a new KReply is not OK until ReplyCode is assigned.
    /// </summary>
    public bool IsReplyOK=>ReplyCode == 200;
    public string Err { get; set; }	
    public PrintJob[] PrintJobs { get; set; }
    public FiscalJob[] FiscalJobs { get; set; }
    public TableStatus[] TablesStatus { get; set; }
    public int StockRemainingSignature { get; set; }
	/// <summary>
	/// Returns Err as is. Because the constructor sets it to empty, the result is an empty string
	/// rather than null unless Err is later set to null.
	/// </summary>
	public string? GetResult () {
		return Err;
	}
	/// <summary>
	/// Starting Err as empty lets callers run string checks on it without first guarding against
	/// null.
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

		/// <summary>
		/// timeclose and IdTRAP are nullable while timeopen is not, so only the opening time is
		/// guaranteed a value. TRANS has no initializer and stays null until assigned.
		/// </summary>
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

/// <summary>
/// Keys has no default, so it is null rather than empty until set.
/// </summary>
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

/// <summary>
/// Both ids are required, so the compiler forces object initializers to set them, and
/// System.Text.Json rejects JSON that lacks either one.
/// </summary>
public class MoveTableRequest
{
	public required int SourceTableId {get;set;}
	public required int DestinationTableId {get;set;}
}

/// <summary>
/// required only demands that the member be set, so OrderItemIds may still be an empty array.
/// </summary>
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

/// <summary>
/// SubItems holds further ParagItemModel instances, so an item can form a tree of any depth.
/// </summary>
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
	/// Starts at -1 rather than 0, unlike idDiscount, which keeps the int default of 0 when nothing
	/// is assigned.
	/// </summary>
	public int IdBonus { get; set; } = -1;
	public ExtraInfo AfterSavedInfo { get; set; }	
	public IList<ParagItemModel> SubItems { get; set; }	
	/// <summary>
	/// Holds four decimal figures; AfterSavedInfo is of this type and is null until set.
	/// </summary>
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

/// <summary>
/// Because this is a struct, copies are by value. IsEmpty is a separate settable flag, not computed
/// from X and Y.
/// </summary>
public struct PointF {
	public float X { get; set; }	
	public float Y { get; set; }	
	public bool IsEmpty { get; set; }	
}

/// <summary>
/// Dates are DateTime but StartTime and ValidTime are strings. The seven weekday flags and the four
/// App flags are independent booleans.
/// </summary>
public class PricelistModel
{
    public int IdTimokat { get; set; }
    public string perig { get; set; }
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
    public int[] aStations { get; set; }
    public bool AppRest { get; set; }
    public bool AppBar { get; set; }
    public bool AppDelivery { get; set; }
    public bool AppToGo { get; set; }
}

/// <summary>
/// Holds both the raw ids and the Product and Accessory objects; nothing here keeps the two in
/// agreement.
/// </summary>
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

/// <summary>
/// IdApoth and IdOmada are both nullable, so an item may name a product, a group, both or neither.
/// </summary>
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
