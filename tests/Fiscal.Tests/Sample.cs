using System.Text.Json;
using PrisaRix.Hardware.Fiscal;

namespace Fiscal.Tests;

static class Sample
{
    /// <summary>
    /// The example's receipt, read as a server reply carries it: two items (one with a discount), a
    /// discount on the total, cash 5.00 and card 5.00, two footers and an invoice customer.
    /// Sales 11.00, after discounts 9.50.
    /// </summary>
    public static Receipt Receipt() =>
        JsonSerializer.Deserialize<Receipt>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "receipt.json")));
}
