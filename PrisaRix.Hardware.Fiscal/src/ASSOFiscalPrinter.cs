/*
 * Connects to the device over HTTP with Digest credentials, finds devices on the network through
 * SSDP, and offers reports, table reads and whole-receipt printing on top of the PostAsync and
 * GetAsync helpers. OpenAsync creates the http client lazily, and SetIP and CloseAsync drop it, so
 * the next OpenAsync or OpenIfClosed rebuilds it. Only the department and tax reads open the
 * client themselves, so the other device calls expect it to exist already. SendReceiptAsync builds
 * its own receipt object and leaves the assoReceip field used by the step-by-step methods alone.
 * The receipt paths copy device error codes into lastErr, which LastCommandError exposes.
 */
using PrisaRix.Hardware.Logging;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Xml.Linq;

namespace PrisaRix.Hardware.Fiscal
{
    public partial class ASSOFiscalPrinter : IFiscalPrinter, IRawFiscalPrinter, IAutoDiscoverableFiscalPrinter
    {
        /// <summary>
        /// The device address is used for every request URL and for the scope of the Digest
        /// credential.
        /// </summary>
        private IPAddress ip;
        /// <summary>
        /// Null until OpenAsync, and null again after SetIP or CloseAsync.
        /// </summary>
        private HttpClient http;
        private string lastErr;
        /// <summary>
        /// Bounds each PostAsync call; GetAsync calls use their own millisecond timeout instead.
        /// </summary>
        private TimeSpan timeout;

        public ASSOFiscalPrinter(IPAddress ip, TimeSpan? timeout = null)
        {
            this.ip = ip;
            this.timeout = timeout ?? TimeSpan.FromSeconds(6000);
        }

        public ASSOFiscalPrinter()
        {
            this.timeout = TimeSpan.FromSeconds(6000);
        }

        /// <summary>
        /// The receipt being built by the step-by-step methods, null when no receipt is open.
        /// </summary>
        private AssoReceipt assoReceip;
        /// <summary>
        /// Department cache, which OpenAsync refreshes only when it is already non-null.
        /// </summary>
        private FiscalDepartment[] assoDepartments;

        // Metode asincrone care invocă GetAsync (...) sau PostAsync (...) trebuie să fie asincrone
        private async Task<bool> OpenIfClosed() => this.http != null || await OpenAsync();

        public string LastCommandError => this.lastErr;

        public bool SupportsInvoice => false;

        public ILogger Logger { get; set; }

        /// <summary>
        /// Password of the device's "service" user for Digest authentication; set by the caller before OpenAsync.
        /// </summary>
        public string ServicePassword { get; set; }

        /// <summary>
        /// Where AutoDiscovery sends its SSDP search; SSDP's own default (broadcast, port 1900) unless set.
        /// </summary>
        public IPEndPoint DiscoveryTarget { get; set; }

        /// <summary>
        /// Each SSDP reply whose location ends in cgi/device.xml has that description document
        /// loaded, and the serialNumber of the first device element becomes FiscalId. Results are
        /// deduplicated by FiscalId, so a device answering twice is listed once. The search returns
        /// early as soon as a new result matches specific_id.
        /// </summary>
        public async Task<IEnumerable<AutoDiscoveryResult>> AutoDiscovery(int timeout, string specific_id = null)
        {
            List<AutoDiscoveryResult> results = new List<AutoDiscoveryResult>();
            SSDP ssdp = new SSDP();
            if (DiscoveryTarget != null) ssdp.SearchTarget = DiscoveryTarget;
            await ssdp.StartDiscoveryAsync(timeout);
            if (ssdp.Results.Count > 0)
            {
                foreach (string ssdpResult in ssdp.Results)
                {
                    string url = FindLocationStringInSSDPResult(ssdpResult);
                    if (url != null)
                    {
                        // XDocument.Load fetches the URL synchronously, so each usable reply adds
                        // one blocking HTTP request to the discovery.
                        XDocument doc = XDocument.Load(url);
                        var nodes = doc.Root.Descendants().Where(x => x.Name.LocalName == "device")?.FirstOrDefault()?.Elements();
                        string fiscalId = nodes.Where(x => x.Name.LocalName == "serialNumber").First().Value;

                        if (!results.Any(x => x.FiscalId == fiscalId))
                        {
                            results.Add(new AutoDiscoveryResult()
                            {
                                FiscalId = fiscalId,
                                FriendlyName = nodes.Where(x => x.Name.LocalName == "friendlyName").First().Value,
                                ConnectionId = url.Replace("http://", "").Replace("/cgi/device.xml", "")
                            });

                            if (specific_id != null && fiscalId == specific_id)
                            {
                                return results;
                            }
                        }
                    }
                }
            }

            return results;
        }

        private string FindLocationStringInSSDPResult(string ssdpResult)
        {
            int indexOfDevice = ssdpResult.IndexOf("cgi/device.xml");
            if (indexOfDevice > -1)
            {
                indexOfDevice += "cgi/device.xml".Length;
                int indexOfStartOfLocation = ssdpResult.IndexOf("location:");
                if (indexOfStartOfLocation > -1)
                {
                    indexOfStartOfLocation += "location:".Length;
                    string location = ssdpResult.Substring(indexOfStartOfLocation, indexOfDevice - indexOfStartOfLocation).Trim();

                    return location;
                }
                return null;
            }

            return null;
        }

        public void SetIP(IPAddress ip)
        {
            // The disposed client is set to null, so OpenAsync builds a new one for the new
            // address.
            this.http?.Dispose();
            this.http = null;
            this.ip = ip;
        }



        public Task CloseAsync()
        {
            // Setting http to null lets the next OpenAsync or OpenIfClosed build a new client.
            this.http?.Dispose();
            this.http = null;
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmZReportAsync()
        {
            // Returns true without contacting the device.
            return Task.FromResult(true);
        }

        public void Dispose()
        {
            this.http?.Dispose();
        }

        public Task<FiscalError> FiscalReportAsync(int fromZ, int toZ)
        {
            throw new NotImplementedException();
        }

        public Task<FiscalError> FiscalReportAsync(DateTime from, DateTime to)
        {
            throw new NotImplementedException();
        }

        public async Task<string> GetVersionAsync()
        {
            // Needs an open client; a failed request returns an empty string rather than null.
            StatusResponse resp = await GetAsync<StatusResponse>("state");
            if (resp == null) return "";

            return resp.Model.ToString();
        }

        /// <summary>
        /// Builds the client only once, with digest credentials bound to the current ip; SetIP
        /// drops it, so the next call builds one for the new address.
        /// </summary>
        public async Task<bool> OpenAsync()
        {
            if (this.http == null)
            {
                CredentialCache cc = new CredentialCache();
                // The Digest credential is registered for the device's base URI only, with the
                // fixed user name service and ServicePassword as it is at this moment. A later
                // change to ServicePassword takes effect only after the client is rebuilt.
                cc.Add(new Uri("http://" + this.ip?.ToString()), "Digest", new NetworkCredential("service", ServicePassword));
                this.http = new HttpClient(new HttpClientHandler() { Credentials = cc });
                this.http.DefaultRequestHeaders.Accept.Clear();
                // Turns off Expect: 100-continue, so each POST body is sent with its headers
                // instead of waiting for an interim reply from the device.
                this.http.DefaultRequestHeaders.ExpectContinue = false;
            }

            if (this.assoDepartments != null)
            {
                //Populate departams
                var departs = await ReadFiscalDepartmentsAsync();
                // A null result keeps the previous cache.
                if (departs != null)
                {
                    this.assoDepartments = departs.ToArray();
                }
            }

            return true;
        }

        public Task OpenDrawerAsync()
        {
            return Task.CompletedTask;
        }
        #region ERROARE

        /// <summary>
        /// Returns null when either table read fails. Otherwise it returns one FiscalDepartment per
        /// device row, in the device's order, with the rate percent looked up in the tax table
        /// fetched first.
        /// </summary>
        public async Task<IEnumerable<FiscalDepartment>> ReadFiscalDepartmentsAsync()
        {
            AssoVatRate[] arr = await this.GetVatRatesAsync();
            if (arr == null) return null;

            await OpenIfClosed();

            AssoDepartment[] resp = await GetAsync<AssoDepartment[]>("tbl/Dep");
            if (resp == null) return null;
            List<FiscalDepartment> res = new List<FiscalDepartment>(resp.Length);
            foreach (var dept in resp)
            {
                // Departments are matched to rates by the rate id, the department's Tax byte,
                // which ToVatCategory reads as a category index. When nothing matches, vat is
                // null and vat.Prc throws.
                var vat = arr.Where(x => x.id == dept.Tax).FirstOrDefault();
                FiscalDepartment f = new FiscalDepartment()
                {
                    DepNo = dept.id,
                    Descr = dept.Name,
                    MaxPrice = dept.MaxPrice,
                    Price = dept.Price,
                    VatCategory = ToVatCategory(dept.Tax),
                    VatPercent = vat.Prc
                };
                res.Add(f);
            }
            return res;
        }
        #endregion
        public async Task<IEnumerable<FiscalHeaderLine>> ReadFiscalHeadersAsync()
        {
            // Unlike the department read, a failed request gives an empty sequence rather than
            // null; only each row's Line is used, and Param is ignored.
            AssoHeader[] resp = await GetAsync<AssoHeader[]>("tbl/Hdr");
            if (resp == null) return Enumerable.Empty<FiscalHeaderLine>();
            List<FiscalHeaderLine> p = new List<FiscalHeaderLine>(resp.Length);
            foreach (var hdr in resp)
            {
                p.Add(new FiscalHeaderLine() { Text = hdr.Line });
            }

            return p;
        }

        public Task<bool> RefuseZReportAsync()
        {
            throw new NotImplementedException();
        }

        public Task<string> SendRawCommandAsync(string command)
        {
            throw new NotImplementedException();
        }

        public async Task<FiscalError> SendReceiptAsync(Receipt receipt)
        {
            // Built locally from the Receipt, so a receipt in progress in assoReceip is neither
            // sent nor cleared.
            AssoReceipt asso = new AssoReceipt();
            foreach (var item in receipt.Items)
            {
                S x = new S();
                x.name = item.Descr;
                x.price = item.UnitPrice;
                x.qty = item.Qnt;
                x.tax = item.Department;
                x.dep = item.Department;
                asso.Add(x);
                // A per-item discount entry directly follows its item; zero or negative discount
                // amounts add nothing.
                if (item.DiscountAmount > 0)
                {
                    asso.Add(new D() { sum = Math.Abs(item.DiscountAmount) * -1 });
                }
            }
            if (receipt.DiscountAmountOnTotal > 0)
            {
                asso.Add(new D() { sum = Math.Abs(receipt.DiscountAmountOnTotal) * -1, all = 1 });
            }
            // pNo is shared across payments, but every branch below assigns it, and a PaymentCode
            // that does not parse sets it to 0.
            int pNo = 1;
            foreach (var item in receipt.Payments)
            {
                //1	Plata cash	13	a
                //2	Card bancar	si)48	b
                //3	Voucher	*B%	c
                //4	Credit								
                //5	Tichete de masa								
                //6	Stornare								
                //8-21	Optiuni 1-14

                if (item.PaymentCode?.Length > 0)
                    {
                        int.TryParse(item.PaymentCode, out pNo);
                    }
                else if (item.PaymentType == PaymentType.Cash)
                {
                    pNo = 1;
                }
                else if (item.PaymentType == PaymentType.Account)
                {
                    pNo = 3;
                }
                else if(item.PaymentType == PaymentType.Card)
                {
                    pNo = 2;
                }
                else
                {
                    pNo = 1;
                }

                P p = new P()
                {
                    no = pNo,
                    Sum = item.Amount
                };

                asso.Add(p);
            }

            
            // Each header becomes its own comment entry without padding, unlike the footers, which
            // are joined into one padded entry.
            foreach (var item in receipt.Headers)
            {
                asso.Add(new C() { cm = item.Text });
            }

            // X ANTET + 22
            StringBuilder sb = new StringBuilder();
            foreach(var x in receipt.Footers)
            {
                double multi = (double)x.Text.Length / 22;
                
                if(multi != (int)multi)
                {
                    multi = (int)multi + 1;
                }
                int width = (int)multi * 22;
                sb.Append(x.Text.PadRight(width, ' '));
            }
            
            asso.Add(new C() { cm = sb.ToString()});

            try
            {
                // A non-success status gives a null resp, so reading resp.Err throws and the
                // general catch reports UnknownError. A timeout of the request's token lands in
                // the OperationCanceledException catch as CommunicationError.
                FiscalResponse resp = await PostAsync<AssoReceipt, FiscalResponse>("chk", asso);
                if (resp.Err != null)
                {
                    lastErr = resp.Err.e;
                    if (resp.Err.e == "x25" || resp.Err.e == "x8B")
                    {
                        return FiscalError.PaperEnd;
                    }

                    if (resp.Err.e == "xD3")
                    {
                        return FiscalError.ZRequired;
                    }

                    return FiscalError.UnknownError;
                }

                return FiscalError.None;
            }
            catch (OperationCanceledException)
            {
                return FiscalError.CommunicationError;
            }
            catch (Exception)
            {
                //Exceptii de procesare
                return FiscalError.UnknownError;
            }
        }

        public async Task<bool> TestAsync()
        {
            StatusResponse resp = await GetAsync<StatusResponse>("state");
            if (resp == null) return false;

            // Reports the device as reachable only when the state reply holds a serial of at least
            // two characters. A failed status gives false, while a timeout or network failure
            // throws.
            return resp.Serial?.Length > 1;
        }

        public Task<bool> WriteFiscalDepartmentsAsync(IEnumerable<FiscalDepartment> fiscalDepartments)
        {
            throw new NotImplementedException();
        }

        public Task<bool> WriteFiscalHeadersAsync(IEnumerable<FiscalHeaderLine> fiscalHeaders)
        {
            throw new NotImplementedException();
        }

        public async Task<FiscalError> XReportAsync()
        {
            // An empty "{}" body means success. Any error other than paper end is reported as
            // UnknownError, and lastErr is not updated.
            string resp = await GetAsync<string>("proc/printreport?10");
            if (resp == null) return FiscalError.UnknownError;
            if (resp != "{}")
            {
                // Default, case-sensitive options are used here, so the reply key must be exactly
                // Err.
                BaseResponse err = JsonSerializer.Deserialize<BaseResponse>(resp);
                if (err.Err != null)
                {
                    if (err.Err.e == "x25" || err.Err.e == "x8B")
                    {
                        return FiscalError.PaperEnd;
                    }
                    return FiscalError.UnknownError;
                }
            }
            return FiscalError.None;
        }

        public async Task<FiscalError> ZReportAsync()
        {
            // Same handling as XReportAsync, with a 10000 ms timeout instead of GetAsync's default
            // 6000 ms.
            string resp = await GetAsync<string>("proc/printreport?0", 10000);
            if (resp == null) return FiscalError.UnknownError;
            if (resp != "{}")
            {
                BaseResponse err = JsonSerializer.Deserialize<BaseResponse>(resp);
                if (err.Err != null)
                {
                    if (err.Err.e == "x25" || err.Err.e == "x8B")
                    {
                        return FiscalError.PaperEnd;
                    }
                    return FiscalError.UnknownError;
                }
            }
            return FiscalError.None;
        }
    }
}
