/*
 * Supplies the host name that DriverConfigurationHost sends to select this machine's terminals.
 */
namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public static class SharedConfigManager
    {
        public static string MachineIdentifier
        {
            get
            {
                return System.Environment.MachineName;
            }
        }
    }
}
