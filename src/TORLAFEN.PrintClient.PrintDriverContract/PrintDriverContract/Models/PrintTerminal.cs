/*
 * Terminal record from the print API. Of its fields, DriverConfigurationHost reads only Name,
 * PhysicalName and PrintTypeName.
 */
using System;

namespace TORLAFEN.PrintClient.PrintDriverContract.Models
{
    public class PrintTerminal
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int PrintTypeId { get; set; }
        public string PrintType { get; set; }
        public string PrintTypeName { get; set; }
        public DateTime? LastPollingTime { get; set; }
        public Guid? HubConnectionId { get; set; }
        public bool Online { get; set; }
        public bool Active { get; set; }
        public int SiteId { get; set; }
        public string PhysicalName { get; set; }
        public Int32? PrintClientId { get; set; }
    }
}
