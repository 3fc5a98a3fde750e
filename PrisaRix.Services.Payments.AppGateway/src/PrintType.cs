namespace PrisaRix.Services.Payments.AppGateway
{
	/// <summary>
	/// How a receipt is handled: not at all, returned as text, or printed by the gateway; for a receipt
	/// issued in the cloud, the gateway neither prints nor recreates one.
	/// </summary>
	public enum PrintType
	{
		None = 0,
		ReturnTextToBePrinted = 1,
		PrintByGateway = 2,
		CloudWithoutRecreate = 3,
		Receipt = PrintByGateway
	}
}
