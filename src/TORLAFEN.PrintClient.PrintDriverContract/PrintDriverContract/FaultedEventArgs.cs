/*
 * Carries a fault's text and type to handlers of BasePrintDriver.Faulted; OnFaulted sets
 * PrintDriver to the raising driver before invoking them. The parameterless constructor leaves
 * Message null.
 */
using System;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public class FaultedEventArgs : EventArgs
    {
        private string message;
        private MessageTypes messageType;

        public string Message
        {
            get { return this.message; }
        }

        public MessageTypes MessageType
        {
            get { return this.messageType; }
        }

        public BasePrintDriver PrintDriver { get; set; }
        public FaultedEventArgs()
        {

        }

        public FaultedEventArgs(string message, MessageTypes msgType = MessageTypes.Exception)
        {
            this.message = message;
            this.messageType = msgType;
        }
    }
}
