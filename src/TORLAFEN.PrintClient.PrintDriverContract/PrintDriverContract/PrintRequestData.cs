/*
 * Print request from the API: Id is reported back, and DataXml, empty by default, goes to Process
 * unless it is "REMOVE".
 */
using System.Runtime.CompilerServices;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public class PrintRequestData
    {
        public PrintRequestData()
        {
            DataXml = string.Empty;
        }

        public string DataXml { get; set; }
        public int Id { get; set; }
    }
}
