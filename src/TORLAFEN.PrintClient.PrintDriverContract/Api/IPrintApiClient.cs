/*
 * Declares the print server's client contract: reading configuration and print types, registering
 * printers and this client, polling print requests, reporting completion or faults, sending logs
 * and downloading content. Most calls return synchronously; only the two downloads are awaitable.
 */
using TORLAFEN.PrintClient.Api.Responses;
using TORLAFEN.PrintClient.PrintDriverContract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TORLAFEN.PrintClient.Api
{
    public interface IPrintApiClient
    {
        PrintConfig GetPrintConfig();

        IEnumerable<PrintTypeData> GetPrintTypes();
        Api.Responses.Response Unregister(string name);
        bool CheckStatus();
        Api.Responses.Response Register(string name, int printTypeId, string physicalName);
        Api.Responses.Response RegisterPrintClient();
        List<PrintRequestData> GetPrintRequests(string printTerminalName, string version);
        Api.Responses.Response ReportCompletion(int printRequestId);
        Api.Responses.Response ReportFault(int printRequestId, string message);
        Api.Responses.Response Log(LogData[] array);
        /// <summary>
        /// Rebuilds the connection from the current settings; call it after settings change so
        /// later requests use the new base address and token.
        /// </summary>
        void ReloadBaseAddress();
        Task<byte[]> DownloadDataAsync(string url);
        Task<string> DownloadStringAsync(string url);
        PrintDriverContract.Api.Responses.GetPrintClientTerminalsResponse GetPrintClientTerminals(string machineIdentifier);
    }
}
