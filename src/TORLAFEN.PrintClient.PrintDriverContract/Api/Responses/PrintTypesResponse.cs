/*
 * Holds the print types that the types endpoint returns, along with status.
 */
using TORLAFEN.PrintClient.PrintDriverContract;
using System.Collections.Generic;

namespace TORLAFEN.PrintClient.Api.Responses
{
    public class PrintTypesResponse : Response
    {
        public IEnumerable<PrintTypeData> PrintTypes { get; set; }
    }
}
