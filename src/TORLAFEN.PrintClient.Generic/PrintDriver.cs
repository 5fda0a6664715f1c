/*
 * Receives serialized print settings, stores them in the printSetting field and prints the
 * referenced PDF on the driver's printer through PdfPrintHelper. Process must set the field before
 * Print reads it.
 */
using TORLAFEN.PrintClient.PrintDriverContract;
using System.Drawing.Printing;

namespace TORLAFEN.PrintClient.Generic;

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
            // Set current printer
            var psSelected = new PrinterSettings();
            psSelected.PrinterName = printerName;

            // Checking the printer first avoids downloading a document that cannot be printed.
            if (!psSelected.IsValid)
                throw new InvalidPrinterException(psSelected);

            var data = PdfPrintHelper.PrintDocument(printerName, printSetting.PrintTemplateUrl, printSetting.NumberOfCopies, PConfig.TracingEnabled, _printApiClient);

            if (PConfig.TracingEnabled)
            {
                // Helper entries carry only message, detail and time, so the driver adds action,
                // machine and terminal identity before logging.
                foreach (var ldEntry in data)
                {
                    ldEntry.ActionIdentifier = ActionIdentifier;
                    ldEntry.MachineName = MachineName;
                    ldEntry.PrintTerminalName = PrintTerminalName;
                    Logger.Log(ldEntry);
                }
            }
        }
        catch (Exception ex)
        {
            // The error is recorded and then rethrown, so the caller still sees the failure.
            LogEvent($"{DateTime.UtcNow.ToString()} - Errored while queuing " + ex);

            if (PConfig.TracingEnabled)
                Log(ActionIdentifier, "Error while sending to print", ex.Message, 0, printerName);
            throw;
        }
    }
}
