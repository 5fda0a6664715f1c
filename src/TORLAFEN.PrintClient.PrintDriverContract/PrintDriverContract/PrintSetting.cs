/*
 * Print options round-tripped through XmlSerializer. The class name is the root element and each
 * public property is a child element.
 */
using System.IO;
using System.Xml.Serialization;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public class PrintSetting
    {
        public string PrintTemplateUrl { get; set; }
        public int NumberOfCopies { get; set; }
        public string ObjectType { get; set; }

        public string Serialize()
        {
            XmlSerializer serializer = new XmlSerializer(this.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, this);
                return textWriter.ToString();
            }
        }

        public static PrintSetting Deserialize(string xmlData)
        {
            PrintSetting retVal = new PrintSetting();
            XmlSerializer serializer = new XmlSerializer(typeof(PrintSetting));

            using (System.IO.StringReader reader = new System.IO.StringReader(xmlData))
            {
                // Malformed XML or a different root element makes Deserialize throw
                // InvalidOperationException; the instance created above is always replaced.
                retVal = serializer.Deserialize(reader) as PrintSetting;
            }

            return retVal;
        }
    }
}
