namespace PrisaRix.Services.Payments.AppGateway
{
	/// <summary>
	/// How a receipt is handled: not at all, returned as text, or printed by the gateway.
	/// </summary>
	public enum PrintType
	{
		None = 0,
		ReturnTextToBePrinted = 1,
		PrintByGateway = 2
	}
}
