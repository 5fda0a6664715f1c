/*
 * Downloads a PDF through the print API client, writes it to a temporary file and launches an
 * external PDF tool once per copy to print that file on the named printer, then deletes the file.
 * When tracing is on it collects timestamped LogData entries for download start, download end,
 * sending and sent, and returns them so the caller can stamp and log them. The tool path comes
 * from settings, or else from the configured tool name beside the executing assembly.
 */
using TORLAFEN.PrintClient.Api;
using TORLAFEN.PrintClient.PrintDriverContract;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace TORLAFEN.PrintClient.Generic;

public static class PdfPrintHelper
{
    public static List<LogData> PrintDocument(string printerName, string url, int numberOfCopies, bool withTrace, IPrintApiClient printApiClient)
    {
        var logData = new List<LogData>();
        var sw = new Stopwatch();

        var toolPath = JsonConfigManager.Settings.PdfToolPath;
        if (string.IsNullOrEmpty(toolPath))
            toolPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, JsonConfigManager.Settings.PdfToolName);

        // The tool is checked before the download, so a missing tool fails without any network
        // call.
        if (!File.Exists(toolPath))
            throw new InvalidProgramException("Missing PDF print tool:" + toolPath);

        if (withTrace)
        {
            var ldEntry = new LogData();
            sw.Start();
            ldEntry.Message = $"Download starting (PdfPrintHelper)";
            ldEntry.DetailInfo = url;
            ldEntry.DatetimeStamp = DateTime.UtcNow;
            logData.Add(ldEntry);
        }


        string filename = null;
        // The async download is waited on synchronously; a null result throws before any temporary
        // file is created.
        byte[] data = printApiClient.DownloadDataAsync(url).GetAwaiter().GetResult();
        if (data == null)
            throw new InvalidOperationException("Download failed:" + url);
        filename = Path.GetTempFileName();
        File.WriteAllBytes(filename, data);

        if (withTrace)
        {
            sw.Stop();
            var ldEntry = new LogData();
            ldEntry.Message = $"Download completed (PdfPrintHelper) in {sw.ElapsedMilliseconds}ms";
            ldEntry.DetailInfo = url;
            ldEntry.DatetimeStamp = DateTime.UtcNow;
            logData.Add(ldEntry);
        }

        string parameterFormat = null;
        // Because parameterFormat starts as null, this default template is always used: {0} is the
        // printer name and {1} the temporary file path.
        if (string.IsNullOrEmpty(parameterFormat))
            parameterFormat = "-exit-on-print -print-to \"{0}\" \"{1}\"";

        if (withTrace)
        {
            sw.Stop();
            var ldEntry = new LogData();
            ldEntry.Message = $"Sending for printing...({numberOfCopies} copies)";
            ldEntry.DetailInfo = url;
            ldEntry.DatetimeStamp = DateTime.UtcNow;
            logData.Add(ldEntry);

            // Restarting here means the final trace entry measures only the print loop, not the
            // download.
            sw.Restart();
        }

        // Embedded double quotes are backslash-escaped so the name stays one quoted argument; a
        // null name formats as empty.
        var safePrinterName = printerName?.Replace("\"", "\\\"");
        try
        {
            // Each copy is a separate tool run, waited on for up to 300000 ms; when numberOfCopies
            // is zero or less, no process starts.
            for (var i = 0; i < numberOfCopies; i++)
            {
                using var process = Process.Start(toolPath, string.Format(parameterFormat, safePrinterName, filename));
                process.WaitForExit(300000);
            }
            if (withTrace)
            {
                sw.Stop();
                var ldEntry = new LogData();
                ldEntry.Message = $"...Sent to print (PdfPrintHelper) in {sw.ElapsedMilliseconds} ms";
                ldEntry.DetailInfo = url;
                ldEntry.DatetimeStamp = DateTime.UtcNow;
                logData.Add(ldEntry);
            }
        }
        finally
        {
            // Cleanup failures are swallowed so a locked temporary file never hides a finished print
            // or the error that stopped it.
            try
            {
                if (File.Exists(filename))
                    File.Delete(filename);
            }
            catch { }
        }

        // With tracing off the returned list is empty.
        return logData;
    }


}
