/*
 * Buffers trace entries in memory and sends them to the print API as one batch. A batch goes out
 * once the count exceeds the buffer size or the flush interval has passed. Each Log call checks
 * both conditions right after adding an entry. BasePrintDriver also calls FlushIfApplicable on
 * each polling pass, so an idle buffer still drains. A failed send keeps the entries for the next
 * attempt, and an empty client id turns Flush into a no-op.
 */
using TORLAFEN.PrintClient.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public class PrintLogInfo
    {
        public string ClientId { get; set; }
        private List<LogData> logs;
        private int bufferSize;
        private string machineName;
        private int flushIntervalMs;
        private DateTime lastFlush;
        private IPrintApiClient _printApiClient;

        public PrintLogInfo(IPrintApiClient printApiClient, string clientId, int bufferSize, int flushIntervalMs, string machineName)
        {
            _printApiClient = printApiClient;
            this.bufferSize = bufferSize;
            this.ClientId = clientId;
            this.machineName = machineName;
            this.flushIntervalMs = flushIntervalMs;
            lastFlush = DateTime.UtcNow;
            logs = new List<LogData>();
        }

        public void Log(string actionIdentifier, string message, string detailInfo, int printRequestId, string printTerminalName)
        {
            LogData d = new LogData();
            d.ActionIdentifier = actionIdentifier;
            d.Message = message;
            d.DetailInfo = detailInfo;
            d.DatetimeStamp = DateTime.UtcNow;
            d.PrintRequestId = printRequestId;
            d.PrintTerminalName = printTerminalName;
            Log(d);
        }

        public void Log(LogData l)
        {
            l.MachineName = machineName;
            logs.Add(l);
            FlushIfApplicable();
        }

        public void FlushIfApplicable()
        {
            // With bufferSize 50 the 51st entry triggers a send. A flushIntervalMs of 0 makes any
            // elapsed time qualify, so each Log tries to send at once.
            if (logs.Count > bufferSize || (DateTime.UtcNow - lastFlush).TotalMilliseconds > flushIntervalMs)
                Flush();
        }

        public void Flush()
        {
            if (string.IsNullOrEmpty(ClientId) || logs.Count == 0)
                return;
            try
            {
                _printApiClient.Log(logs.ToArray());
                // Cleared only after the API call returns. If the call throws, the batch and
                // lastFlush stay as they were, so the next check retries at once.
                logs.Clear();
                lastFlush = DateTime.UtcNow;
            }
            catch
            {
                //do nothing...log warning
            }
        }
    }
}
