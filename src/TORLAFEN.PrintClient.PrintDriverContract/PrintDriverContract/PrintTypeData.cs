/*
 * Id, display name and type name of a print type.
 */
namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public class PrintTypeData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
    }
}
