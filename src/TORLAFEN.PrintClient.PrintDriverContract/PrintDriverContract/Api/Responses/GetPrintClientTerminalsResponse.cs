/*
 * Print API response carrying the terminals that DriverConfigurationHost turns into driver
 * configurations; the terminal list starts empty.
 */
using TORLAFEN.PrintClient.Api.Responses;
using TORLAFEN.PrintClient.PrintDriverContract.Models;
using System.Collections.Generic;

namespace TORLAFEN.PrintClient.PrintDriverContract.Api.Responses
{
    public class GetPrintClientTerminalsResponse : Response
    {
        public List<PrintTerminal> Terminals { get; set; } = new List<PrintTerminal>();
    }
}
