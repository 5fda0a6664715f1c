/*
 * Handles one print request. Process parses the request data into the printSetting field, and
 * Print then reads that field, so Print depends on Process having set it first. Print downloads
 * the template text through the API client, encodes it as UTF-8 and passes the same bytes to
 * RawPrinterHelper once per copy. Any failure is written to the event log and to Log before it is
 * rethrown.
 */
using TORLAFEN.PrintClient.PrintDriverContract;
using System.Text;

namespace TORLAFEN.PrintClient.ZPL;

/// <summary>
/// Prints a ZPL template URL on the configured printer as raw data through the Windows spooler.
/// </summary>
public class PrintDriver : BasePrintDriver
{
    private PrintSetting? printSetting;

    protected override void Process(string data)
    {
        printSetting = PrintSetting.Deserialize(data);

        LogEvent($"{DateTime.UtcNow.ToString()} - Processing URL " + printSetting.PrintTemplateUrl);

        Print();
    }

    private void Print()
    {
        try
        {
            Log(ActionIdentifier, "Download starting", printSetting.PrintTemplateUrl, 0, PrintTerminalName);
            // Blocks on the async download. A null result is turned into an exception so the catch
            // below logs it like any other failure.
            var label = _printApiClient.DownloadStringAsync(printSetting.PrintTemplateUrl).GetAwaiter().GetResult()
                ?? throw new InvalidOperationException("Download failed:" + printSetting.PrintTemplateUrl);
            var bytes = Encoding.UTF8.GetBytes(label);

            Log(ActionIdentifier, $"Sending for printing...({printSetting.NumberOfCopies} copies)", printSetting.PrintTemplateUrl, 0, PrintTerminalName);
            // Each copy becomes its own spooler document. A NumberOfCopies of zero or less sends
            // nothing, but both log lines still run.
            for (var i = 0; i < printSetting.NumberOfCopies; i++)
                RawPrinterHelper.SendBytes(printerName, bytes);
            Log(ActionIdentifier, "...Sent to print", printSetting.PrintTemplateUrl, 0, PrintTerminalName);
        }
        catch (Exception ex)
        {
            LogEvent($"{DateTime.UtcNow.ToString()} - Errored while queuing " + ex);

            Log(ActionIdentifier, "Error while sending to print", ex.Message, 0, PrintTerminalName);
            // Rethrows after logging so the caller reports the fault.
            throw;
        }
    }
}
