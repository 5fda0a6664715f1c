/*
 * One trace entry sent in batches to the print API. PrintLogInfo stamps the UTC time and machine
 * name; PrintRequestId 0 marks heartbeats and service failures.
 */
using System;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public class LogData
    {
        public string ActionIdentifier { get; set; }
        public string Message { get; set; }
        public string DetailInfo { get; set; }
        public DateTime DatetimeStamp { get; set; }
        public int PrintRequestId { get; set; }
        public string PrintTerminalName { get; set; }
        public string MachineName { get; set; }
    }
}
