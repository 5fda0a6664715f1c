/*
 * Tracing settings from the print API; BasePrintDriver refreshes them every 30 minutes and uses
 * all-off values when fetching fails.
 */
using System.Text.Json.Serialization;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public class PrintConfig
    {
        public bool TracingEnabled { get; set; }

        public int TracingBufferSize { get; set; }

        public int TracingBufferFlushIntervalMs { get; set; }
    }
}
