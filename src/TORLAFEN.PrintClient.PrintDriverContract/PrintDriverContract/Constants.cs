using System;

namespace TORLAFEN.PrintClient.PrintDriverContract
{

    /// <summary>
    /// The message types that are used to log messages to the event log.
    /// </summary>
    public enum MessageTypes
    {

        /// <summary>
        /// The exception message type is used to log an exception.
        /// </summary>
        Exception,

        /// <summary>
        /// The warning message type is used to notify the user of a warning that was encountered.
        /// </summary>
        Warning,

        /// <summary>
        /// The information message type is used to notify the user of an informational message.
        /// </summary>
        Information
    }

    /// <summary>
    /// The names of the supported print types.
    /// </summary>
    public static class PrintTypes
    {

        /// <summary>
        /// Indicates a ZPL print type.
        /// </summary>
        public const string ZPL = "ZPL";

        /// <summary>
        /// The name of the generic print type.
        /// </summary>
        public const string Generic = "Generic";
    }

}
