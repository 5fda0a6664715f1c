using System.Diagnostics;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    /// <summary>
    /// Writes to the Windows event log under the "ZalleLor" log, one source per process.
    /// </summary>
    public static class PrintWorkspace
    {
        private static EventLog _EventLog = null;

        public static void LogEvent(string moduleName, string message, EventLogEntryType type)
        {
            try
            {
                CheckAndCreateEventLog(moduleName);

                // Writes specified message to the specified event log.
                _EventLog.WriteEntry(message, type);
            }
            catch
            {
                //its just loggin
            }

        }

        private static void CheckAndCreateEventLog(string moduleName)
        {
            // The first module name used fixes the source for every later call, even from other
            // modules.
            if (_EventLog == null)
            {
                // Create the source, if it does not already exist.
                try
                {
                    EventLog.SourceExists(moduleName, ".");

                }
                catch
                {
                    //its no problem if we cannot check...just soldier on..
                }

                try
                {
                    // Creating a source needs admin rights. Without them, the fallback source name
                    // is used instead.
                    EventLog.CreateEventSource(
                       moduleName, "ZalleLor");
                }
                catch (System.ArgumentException)
                {
                    //argument exception indicates source already exists......this is ok.
                }
                catch
                {
                    // in the case where we do not have administrator priviliges.
                    moduleName = "ZalleLor.Application";
                }

                _EventLog = new EventLog("ZalleLor", ".", moduleName);
            }
        }
    }
}
