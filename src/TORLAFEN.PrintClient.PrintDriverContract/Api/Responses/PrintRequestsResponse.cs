/*
 * Holds the pending print requests that the requests endpoint returns.
 */
using TORLAFEN.PrintClient.PrintDriverContract;
using System.Collections.Generic;

namespace TORLAFEN.PrintClient.Api.Responses
{
    class PrintRequestsResponse : Response
    {
        public List<PrintRequestData> PrintRequests { get; set; }
    }
}
