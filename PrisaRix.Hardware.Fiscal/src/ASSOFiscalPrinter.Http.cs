/*
 * Sends requests to the device's HTTP interface under /cgi/ and turns its JSON replies into the
 * nested model classes. PostAsync serializes a request body and bounds the call with the instance
 * timeout. GetAsync takes a millisecond timeout per call and can hand back the raw body as a
 * string. Both use the shared http client, so OpenAsync must have created it first. Both return
 * default(R), which is null for the model classes, on a non-success status.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;

namespace PrisaRix.Hardware.Fiscal
{
    public partial class ASSOFiscalPrinter : IFiscalPrinter, IRawFiscalPrinter
    {
        private async Task<R> PostAsync<S, R>(string method, S data)
        {
            CultureInfo cl = new CultureInfo(CultureInfo.CurrentCulture.LCID);
            cl.NumberFormat.NumberDecimalSeparator = ".";

            JsonSerializerOptions opts = new JsonSerializerOptions()
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.GreekandCoptic)
            };

            // Serializing as object uses the runtime type, so the anonymous wrappers in
            // AssoReceipt.F keep their S, P, C, D or R keys. WhenWritingDefault drops nulls and
            // zeros, so a D with only sum set sends just sum.
            string requestData = JsonSerializer.Serialize<object>(data, opts);
            var content = new StringContent(requestData);

            var cancellationTokenSource = new CancellationTokenSource(this.timeout);

            var resp = await this.http.PostAsync("http://" + ip.ToString() + "/cgi/" + method, content, cancellationTokenSource.Token);
            if (resp.IsSuccessStatusCode)
            {
                string str_resp = await resp.Content.ReadAsStringAsync();
                // Default options are case-sensitive, so reply keys must match FiscalResponse's
                // property names exactly, unlike in GetAsync.
                return JsonSerializer.Deserialize<R>(str_resp);
            }
            return default(R);
        }

        private async Task<R> GetAsync<R>(string method, int timeout = 6000)
        {
            var cancellationTokenSource = new CancellationTokenSource(timeout);
            var resp = await this.http.GetAsync("http://" + ip.ToString() + "/cgi/" + method, cancellationTokenSource.Token);
            if (resp.IsSuccessStatusCode)
            {
                string str_resp = await resp.Content.ReadAsStringAsync();
                // For R = string the body is returned unparsed, which the report methods use to
                // compare it with "{}".
                if (typeof(R) == typeof(string))
                {
                    return (R)(object)str_resp;
                }

                JsonSerializerOptions opts = new JsonSerializerOptions()
                {
                    PropertyNameCaseInsensitive = true,
                    Converters = { new NumberToBoolJsonConverter() }
                };

                return JsonSerializer.Deserialize<R>(str_resp, opts);
            }
            return default(R);
        }
    }
}
