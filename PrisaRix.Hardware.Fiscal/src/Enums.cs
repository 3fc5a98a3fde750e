namespace PrisaRix.Hardware.Fiscal.Common.Enums
{
    public enum PaymentType
    {
        Cash = 0,
        Card,
        Check,
        Account
    }

    /// <summary>
    /// Line type. The Custom drivers name them Sale/Void/Return, the Micrelec family Sales/Voucher/Refund.
    /// </summary>
    public enum ReceiptType
    {
        Sale = 0,
        Sales = Sale,
        Void = 1,
        Return = 2,
        Refund = Return,
        Voucher = 3
    }

    public enum VatCategory
    {
        A,
        B,
        C,
        D,
        E
    }

    public enum FiscalHeaderLineAligment
    {
        Center,
        Left,
        Rigth
    }
}
