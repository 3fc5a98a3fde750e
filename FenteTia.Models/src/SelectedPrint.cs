/*
 * Lists the selectable report printouts. Members take sequential values from zero, so inserting
 * one in the middle shifts every later value. The aliases at the end reuse existing values and add
 * no new reports.
 */
namespace FenteTia.Models
{
    public enum SelectedPrint
    {
        ParaggeliesAnaTrapezi,
        CashPERServit,
        ParaggeliesAnaEidos,
        ParaggeliesAnaOmada,
        EkptAnaServit,
        Recipes,
        TzirosTrap,
        CashPerYpokat,
        Times,
        TzirosOverTime,
        /// <summary>
        /// type = 10
        /// </summary>
        NoneSelected,
        /// <summary>
        /// CashPERStation is 11, directly after NoneSelected at 10.
        /// </summary>
        CashPERStation,
        PARAGGELIES_PER_SERVIT,
        HotelPosa,
        CashPerDeliveryBoy,
        EksoflhmenaAneksoflhtaMagaziou,
        /// <summary>
        /// type = 16
        /// </summary>
        Akurwseis,
        /// <summary>
        /// X_Hmeras is 17, directly after Akurwseis at 16.
        /// </summary>
        X_Hmeras,
        PaymentsFromHotelRooms,
        OrdersPerModule,
        PelatHistoryDelivery,
        VardiaServit,
        ReceiptsPerTable,
        ReceiptsPerServit,
        AddressesPerDeliveryBoy,
        VardiesAnaServitoro,
        ExternalOrders,
        OpenTrapeziaDeltioNoReceipt,
        AneksoflitaTrapezia,
        MeanDeliveryTime,

        // Names the app uses for the reports above.
        ANAFORES = CashPERServit,
        /// <summary>
        /// Each alias equals its target, so a switch cannot use both as separate case labels.
        /// </summary>
        PARAGELIES_ANA_WAITER = PARAGGELIES_PER_SERVIT,
        PARAG_ENOTHTES = ParaggeliesAnaOmada,
        EKPTOSEIS_ANA_WAITER = EkptAnaServit,
        PLIROMES_ANA_MODULE = OrdersPerModule,
        ANEXOFLITA_TRAPEZIA = AneksoflitaTrapezia,
        X_FULL_REPORT_BY_CHECKIN = VardiaServit,
    }
}
