/*
 * Sends a byte array to a named Windows printer as one RAW document through winspool.drv, so the
 * printer gets the bytes without driver rendering. SendBytes opens the printer, starts a document
 * and a page, writes the bytes, then ends the page and the document, in that order. The
 * short-circuited condition stops at the first step that fails and throws that step's Win32 error.
 * Once OpenPrinter has succeeded, the handle is closed whether or not a later step failed.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TORLAFEN.PrintClient.ZPL;

/// <summary>
/// Sends bytes unchanged to a printer as one RAW spooler document.
/// </summary>
public static class RawPrinterHelper
{
    /// <summary>
    /// The sequential ANSI layout matches the DOC_INFO_1 structure that the ANSI StartDocPrinter
    /// entry reads, so the field order must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private class DocInfo
    {
        public string pDocName;
        public string pOutputFile;
        public string pDataType;
    }

    [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
    private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

    [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
    private static extern int StartDocPrinter(IntPtr printer, int level, [In] DocInfo docInfo);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool StartPagePrinter(IntPtr printer);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndPagePrinter(IntPtr printer);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndDocPrinter(IntPtr printer);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr printer);

    /// <summary>
    /// Throws Win32Exception with the spooler's last error when a call fails.
    /// </summary>
    public static void SendBytes(string printerName, byte[] bytes)
    {
        if (!OpenPrinter(printerName, out var printer, IntPtr.Zero))
            throw new Win32Exception(Marshal.GetLastWin32Error());
        try
        {
            // Level 1 selects DOC_INFO_1. pOutputFile stays null, so output goes to the printer's
            // port. StartDocPrinter returns a job id, or zero on failure.
            if (StartDocPrinter(printer, 1, new DocInfo { pDocName = "ZPL label", pDataType = "RAW" }) == 0
                || !StartPagePrinter(printer)
                || !WritePrinter(printer, bytes, bytes.Length, out _)
                || !EndPagePrinter(printer)
                || !EndDocPrinter(printer))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
        finally
        {
            ClosePrinter(printer);
        }
    }
}
