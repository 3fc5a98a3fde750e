/*
 * Handles server replies about stock and printing. HandleKReply flags a stock refresh when the
 * reply's stock signature differs from the stored one, then, if local printing is enabled, sends
 * any print jobs on to be printed. Before each job is printed, its JsonElement binding values are
 * turned into plain strings, decimals and lists, and a dialog offers a retry after each failed
 * attempt. The printer is rebuilt from app settings and the device model before each batch and is
 * kept in one shared static field. WaitForPrintJobsAsync polls the proxy and feeds jobs through
 * the same path.
 */
using LanvaVel.Peripherals.Printer;

using FenteTia.Common.RuntimeSettings;
using FenteTia.Models;
using FenteTia.Proxy;

using PrisaRix.Hardware;
using PrisaRix.Templates;

using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaVel.Helpers;

public class CloudPrintHelper
{
    /// <summary>
    /// This is replaced only when InitializePrinter matches a case; with a blank printer setting it
    /// keeps its previous value, which may be null.
    /// </summary>
    private static ISelfPrinter? printer;

    /// <summary>
    /// Starts true and is set true again whenever the signature changes; this class never sets it
    /// back to false.
    /// </summary>
    public static bool MustRefreshStocks = true;
    public static async Task HandleKReply(KReply? reply)
    {
        if (reply is null)
        {
            return;
        }

        // The new signature is stored even when local printing is off, so a later reply with the
        // same signature does not raise the flag again.
        if (reply.StockRemainingSignature != OrderRuntimeSettings.StockRemainingSignature)
        {
            MustRefreshStocks = true; // do not update but signal to refresh
            OrderRuntimeSettings.StockRemainingSignature = reply.StockRemainingSignature;
        }

        // The print jobs are left alone when local printing is off.
        if (!App.Model.UseLocalPrinter)
        {
            return;
        }

        // A null or empty job array makes this comparison false, so nothing is printed.
        if (reply.PrintJobs?.Length > 0)
        {
            await HandlePrintJobs(reply.PrintJobs);
        }
    }

    /// <summary>
    /// Polls once a second until the expected number of jobs (one unless told) has arrived, or the
    /// token is cancelled. Any failure during a poll ends the wait silently.
    /// </summary>
    public static async Task WaitForPrintJobsAsync(int expectedPrintJobs = 1, CancellationToken? cancellation = null)
    {
        // Without a token, the token comes from a source that is never cancelled, so the loop ends
        // only when enough jobs arrive or an exception occurs.
        cancellation ??= new CancellationTokenSource().Token;

        int receivedPrintJobs = 0;
        // Jobs are counted across polls; with 2 expected, a single poll that returns 3 ends the
        // loop.
        while (!cancellation.Value.IsCancellationRequested && receivedPrintJobs < expectedPrintJobs)
        {
            await Task.Delay(1000, cancellation.Value);

            try
            {
                var reply = await App.Model.Proxy.GetPendingPrintsAsync();
                // Replies without jobs are not passed to HandleKReply, so their stock signature is
                // not checked here.
                if (reply?.PrintJobs?.Length > 0)
                {
                    receivedPrintJobs += reply.PrintJobs.Length;
                    await HandleKReply(reply);
                }
            }
            catch (Exception)
            {
                // An exception from the proxy or from printing ends the wait without rethrowing.
                return;
            }
        }
    }

    private static async Task HandlePrintJobs(PrintJob[]? printJobs)
    {
        if (printJobs is null)
        {
            return;
        }

        InitializePrinter();

        if (printer is null)
        {
            return;
        }

        foreach (var job in printJobs)
        {
            // The job's binding dictionary is changed in place before it reaches the printer.
            ConvertJsonElementsToBindingDataValues(job);

            PrintResult result;
            // The same job is sent again until it succeeds or the user chooses Abort, which moves
            // on to the next job.
            do
            {
                result = await printer.PrintJobAsync(job);
                if (result != PrintResult.OK)
                {
                    if (!await Application.Current!.MainPage!.DisplayAlert(
                                                    L10n.Localize("PrintFailed"),
                                                    L10n.Localize("Retry") + "?",
                                                    L10n.Localize("Retry"),
                                                    L10n.Localize("Abort"))) break;
                }
            }
            while (result != PrintResult.OK);
        }
    }

    private static void ConvertJsonElementsToBindingDataValues(PrintJob job)
    {
        if (job.BindingData?.Count > 0)
        {
            // Only the first value is checked; if it is not a JsonElement, no entry in the
            // dictionary is converted.
            if (job.BindingData.First().Value is JsonElement)
            {
                ConvertDictionaryValuesFromJsonElementsToValues(job.BindingData);
            }
        }
    }

    private static void ConvertDictionaryValuesFromJsonElementsToValues(Dictionary<string, object?> dic)
    {
        foreach (var item in dic)
        {
            if (item.Value is JsonElement jElement)
            {
                if (jElement.ValueKind == JsonValueKind.String)
                {
                    // Strings become strings, with null read as empty, and numbers become
                    // decimals, so 2.50 becomes 2.50m.
                    dic[item.Key] = jElement.GetString() ?? string.Empty;
                }
                else if (jElement.ValueKind == JsonValueKind.Number)
                {
                    dic[item.Key] = jElement.GetDecimal();
                }
                else if (jElement.ValueKind == JsonValueKind.True)
                {
                    // Booleans are stored as the strings "true" and "false", not as bool values.
                    dic[item.Key] = "true";
                }
                else if (jElement.ValueKind == JsonValueKind.False)
                {
                    dic[item.Key] = "false";
                }
                else if (item.Key == "Items")
                {
                    var newItemsDic = JsonSerializer.Deserialize<List<Dictionary<string, object?>>>(jElement);
                    if (newItemsDic is not null)
                    {
                        foreach (var subdic in newItemsDic)
                        {
                            ConvertDictionaryValuesFromJsonElementsToValues(subdic);
                        }

                        dic[item.Key] = newItemsDic;
                    }
                }
            }
        }
    }

    private static void InitializePrinter()
    {
        string printerSetting = (App.Model.AppSettings.LocalPrinterSetting);
        // "embedded" chooses a printer class by device model and manufacturer, and any other
        // non-blank setting is passed to GenericBluetoothPrinter as its first argument.
        if (printerSetting == "embedded")
        {
            // The first two checks compare case-sensitively, and the last two compare lowercased
            // values.
            if ((Microsoft.Maui.Devices.DeviceInfo.Model.StartsWith("M1") && Microsoft.Maui.Devices.DeviceInfo.Manufacturer == "Telpo")
                || (Microsoft.Maui.Devices.DeviceInfo.Model == "M8" && Microsoft.Maui.Devices.DeviceInfo.Manufacturer == "QUALCOMM"))
            {
                printer = new TelpoM1UsbPrinter();
            }
            else if (Microsoft.Maui.Devices.DeviceInfo.Model == "rk3568_r" && Microsoft.Maui.Devices.DeviceInfo.Manufacturer == "rockchip")
            {
                printer = new RockChipKioskPrinter();
            }
            else if (Microsoft.Maui.Devices.DeviceInfo.Model.ToLower() == "k20" && Microsoft.Maui.Devices.DeviceInfo.Manufacturer.ToLower() == "telpo")
            {
                printer = new TelpoK20KioskPrinter();
            }
            else if (Microsoft.Maui.Devices.DeviceInfo.Model.ToLower() == "k8" && Microsoft.Maui.Devices.DeviceInfo.Manufacturer.ToLower() == "rockchip")
            {
                printer = new TelpoK8KioskPrinter();
            }
            else
            {
                // An unmatched device falls back to a generic Bluetooth printer with a fixed first
                // argument and small size.
                printer = new GenericBluetoothPrinter("00:11:22:33:44:55", ScreenSizes.Small);
            }
        }
        else if (!string.IsNullOrWhiteSpace(printerSetting))
        {
            // The size setting is parsed as a ScreenSizes name; null or unknown text falls back to
            // Small.
            if (!Enum.TryParse<ScreenSizes>(App.Model.AppSettings.LocalPrinterSizeSetting, out var size))
            {
                size = ScreenSizes.Small;
            }

            printer = new GenericBluetoothPrinter(
                printerSetting,
                size);
        }
    }

    public static async void PrintText(string? text)
    {
        InitializePrinter();

        if (printer is null)
        {
            return;
        }

        // The {Text} placeholder in this template is filled from the "Text" binding entry below.
        byte[] data = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?> <Stack>    <Label Text=\"{Text}\" HAlign=\"Center\" FontSize=\"10\" Margin=\"0,15,0,0\" Wrap=\"CharacterWrap\"/></Stack>");

        var job = new PrintJob
        {
            Type = "text",
            Data = data,
            BindingData = new Dictionary<string, object?>
            {
                { "Text", text },
            }
        };

        // The result is not checked, and there is no retry prompt here.
        await printer.PrintJobAsync(job);
    }
}
