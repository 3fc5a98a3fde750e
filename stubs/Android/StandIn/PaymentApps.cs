// Stands in for the card-payment apps installed on the device (device.json's PaymentApps): the Viva
// terminal app (a vivapayclient://pay/v1 URI in an ACTION_VIEW intent, answered by starting the
// caller's callback URI), and the NBG and ePay apps (an intent action with a jsonPayload extra in the
// A.1155 transaction form, answered with a jsonResult extra to the activity that started them for a
// result). All three charge the card held to the terminal, whose state lives in payment-terminal.json
// in the data folder: the terminal id, the card (type, number, available balance) and the transactions
// taken, which refunds are checked against.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.StandIn;

public static class PaymentApps
{
    public sealed class Terminal
    {
        public string TerminalId { get; set; } = "16000001";
        public string CardType { get; set; } = "VISA";
        public string CardNumber { get; set; } = "411111******1111";
        /// <summary>What the card can still be charged.</summary>
        public decimal Available { get; set; } = 1000m;
        public List<Transaction> Transactions { get; set; } = new();
    }

    public sealed class Transaction
    {
        public string App { get; set; }
        public string TransactionId { get; set; }
        public string Rrn { get; set; }
        public string AuthCode { get; set; }
        /// <summary>The caller's reference (client transaction id, receipt UID).</summary>
        public string Reference { get; set; }
        public decimal Amount { get; set; }
        public decimal Tip { get; set; }
        public decimal Refunded { get; set; }
        /// <summary>The provider signature the sale carried (A.1155), if any.</summary>
        public string ProviderSignature { get; set; }
        public DateTime Time { get; set; }
    }

    static readonly JsonSerializerOptions json = new() { WriteIndented = true };
    static readonly object gate = new();

    static string File => Path.Combine(AndroidDevice.DataFolder, "payment-terminal.json");

    /// <summary>The terminal's state as payment-terminal.json holds it.</summary>
    public static Terminal Load()
    {
        lock (gate)
            return System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Terminal>(System.IO.File.ReadAllText(File)) : new Terminal();
    }

    static void Save(Terminal terminal) => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(terminal, json));

    /// <summary>Charges the card; the transaction, or the reason it was declined.</summary>
    internal static (Transaction Transaction, Terminal Terminal, string Error) Sale(string app, decimal amount, decimal tip, string reference, string signature)
    {
        lock (gate)
        {
            var terminal = Load();
            if (amount <= 0)
                return (null, terminal, "Invalid amount");
            if (tip < 0 || tip > amount)
                return (null, terminal, "Invalid tip amount");
            if (amount + tip > terminal.Available)
                return (null, terminal, "Declined: insufficient funds");
            var tx = new Transaction
            {
                App = app,
                TransactionId = Guid.NewGuid().ToString(),
                Rrn = Random.Shared.NextInt64(100_000_000_000, 999_999_999_999).ToString(),
                AuthCode = Random.Shared.Next(100_000, 999_999).ToString(),
                Reference = reference,
                Amount = amount,
                Tip = tip,
                ProviderSignature = signature,
                Time = DateTime.Now,
            };
            terminal.Available -= amount + tip;
            terminal.Transactions.Add(tx);
            Save(terminal);
            return (tx, terminal, null);
        }
    }

    /// <summary>Refunds up to what is left of an earlier sale of the same app, back to the card.</summary>
    internal static (Transaction Transaction, Terminal Terminal, string Error) Refund(string app, string transactionId, decimal amount)
    {
        lock (gate)
        {
            var terminal = Load();
            var tx = terminal.Transactions.FirstOrDefault(t => t.App == app && t.TransactionId == transactionId);
            if (tx == null)
                return (null, terminal, "Transaction not found");
            if (amount <= 0 || amount > tx.Amount + tx.Tip - tx.Refunded)
                return (null, terminal, "Invalid refund amount");
            tx.Refunded += amount;
            terminal.Available += amount;
            Save(terminal);
            return (tx, terminal, null);
        }
    }

    /// <summary>The Viva terminal app: vivapayclient://pay/v1?action=sale|cancel&amp;... answered at the callback URI.</summary>
    [Activity]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "vivapayclient", DataHost = "pay")]
    [ActivityManager.App("viva")]
    sealed class VivaTerminal : Activity
    {
        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var uri = Intent.Data;
            var callback = uri.GetQueryParameter("callback");
            var action = uri.GetQueryParameter("action");
            var answer = new Dictionary<string, string> { ["action"] = action, ["clientTransactionId"] = uri.GetQueryParameter("clientTransactionId") };
            (Transaction Transaction, Terminal Terminal, string Error) done;
            if (string.IsNullOrEmpty(uri.GetQueryParameter("appId")) || string.IsNullOrEmpty(callback))
                done = (null, null, "Invalid request");
            else if (!long.TryParse(uri.GetQueryParameter("amount"), out var cents) || cents <= 0)
                done = (null, null, "Invalid amount");
            else if (action == "sale")
            {
                long.TryParse(uri.GetQueryParameter("tipAmount") ?? "0", out var tipCents);
                var signature = uri.GetQueryParameter("aadeProviderSignature");
                done = uri.GetQueryParameter("aadeProviderId") != null && (string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(uri.GetQueryParameter("aadeProviderSignatureData")))
                    ? (null, null, "Missing AADE provider signature")
                    : Sale("viva", cents / 100m, tipCents / 100m, answer["clientTransactionId"], signature);
            }
            else if (action == "cancel")
                done = Refund("viva", uri.GetQueryParameter("referenceNumber"), cents / 100m);
            else
                done = (null, null, "Invalid action");

            answer["status"] = done.Error == null ? "success" : "fail";
            answer["message"] = done.Error ?? "Transaction successful";
            if (done.Transaction is { } tx)
            {
                answer["amount"] = uri.GetQueryParameter("amount");
                answer["tipAmount"] = ((long)(tx.Tip * 100)).ToString(CultureInfo.InvariantCulture);
                answer["transactionId"] = tx.TransactionId;
                answer["referenceNumber"] = tx.TransactionId;
                answer["rrn"] = tx.Rrn;
                answer["authorisationCode"] = tx.AuthCode;
                answer["tid"] = done.Terminal.TerminalId;
                answer["cardType"] = done.Terminal.CardType;
                answer["accountNumber"] = done.Terminal.CardNumber;
            }
            if (!string.IsNullOrEmpty(callback))
            {
                var query = string.Join("&", answer.Where(a => a.Value != null).Select(a => $"{a.Key}={System.Uri.EscapeDataString(a.Value)}"));
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse($"{callback}?{query}")).SetFlags(ActivityFlags.NewTask));
            }
            Finish();
        }
    }

    /// <summary>
    /// The NBG and ePay apps' intents: the jsonPayload {data:{id:"sale"|"refund", data:{amount, amount_cent (tip),
    /// scl_amount (reference), original_transaction (refund), scl_transaction{payable_amount, transaction_nonce...}}}},
    /// answered with jsonResult {status:"approved"|"declined", message, transaction_id, rrn, auth_code, terminal_id, card_type}.
    /// </summary>
    abstract class JsonPaymentApp : Activity
    {
        protected abstract string App { get; }

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            (Transaction Transaction, Terminal Terminal, string Error) done;
            try
            {
                var request = JsonNode.Parse(Intent.GetStringExtra("jsonPayload"))["data"];
                var data = request["data"];
                decimal Amount(JsonNode n) => n == null ? 0 : decimal.Parse((string)n, NumberStyles.Number, CultureInfo.InvariantCulture);
                var amount = Amount(data["amount"]);
                var signed = data["scl_transaction"];
                done = (string)request["id"] switch
                {
                    "sale" when signed != null && Amount(signed["payable_amount"]) != amount => (null, null, "Amount differs from the signed payable amount"),
                    "sale" => Sale(App, amount, Amount(data["amount_cent"]), (string)data["scl_amount"], (string)signed?["transaction_nonce"]),
                    "refund" => Refund(App, (string)data["original_transaction"], amount),
                    _ => (null, null, "Invalid request"),
                };
            }
            catch (Exception e) when (e is JsonException or FormatException or NullReferenceException or InvalidOperationException)
            {
                done = (null, null, "Invalid request");
            }
            var result = new JsonObject
            {
                ["status"] = done.Error == null ? "approved" : "declined",
                ["message"] = done.Error ?? "Approved",
                ["transaction_id"] = done.Transaction?.TransactionId,
                ["rrn"] = done.Transaction?.Rrn,
                ["auth_code"] = done.Transaction?.AuthCode,
                ["terminal_id"] = done.Terminal?.TerminalId,
                ["card_type"] = done.Transaction == null ? null : done.Terminal.CardType,
            };
            SetResult(Result.Ok, new Intent().PutExtra("jsonResult", result.ToJsonString()));
            Finish();
        }
    }

    [Activity]
    [IntentFilter(new[] { "nbg.intent.action.PAYMENT" })]
    [ActivityManager.App("nbg")]
    sealed class NbgTerminal : JsonPaymentApp
    {
        protected override string App => "nbg";
    }

    [Activity]
    [IntentFilter(new[] { "epay.intent.action.SALE" })]
    [ActivityManager.App("epay")]
    sealed class EPayTerminal : JsonPaymentApp
    {
        protected override string App => "epay";
    }
}
