/*
 * Turns a list of string dictionaries into XML: one BaseElementName root, one ChildElementName
 * element per record and one text element per pair. Both names must be set before Build, which
 * stores its output in Result.
 */
using System.Collections.Generic;
using System.Xml;

namespace SYMETROInterface
{
    public class XmlBuilder
    {
        public string BaseElementName { get; set; }
        public string ChildElementName { get; set; }
        public List<Dictionary<string, string>> Records { get; set; }
        public XmlDocument Result;

        public XmlBuilder(List<Dictionary<string, string>> records)
        {
            Records = records;
        }

        // Build
        public void Build()
        {
            var doc = new XmlDocument();

            // Write down the XML declaration
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);

            // The new document has no root yet, so root is null and the declaration is simply
            // appended as the first node.
            var root = doc.DocumentElement;
            doc.InsertBefore(xmldecl, root);

            XmlElement firstLevelElement = doc.CreateElement(BaseElementName);
            doc.AppendChild(firstLevelElement);

            foreach (var record in Records)
            {
                XmlElement secondLevelElement = doc.CreateElement(ChildElementName);
                firstLevelElement.AppendChild(secondLevelElement);

                foreach (var item in record)
                {
                    // Each key becomes an element name, so keys must be valid XML names, while
                    // values go into text nodes that are escaped when written out.
                    XmlElement element = doc.CreateElement(item.Key);
                    XmlText text = doc.CreateTextNode(item.Value);
                    element.AppendChild(text);

                    secondLevelElement.AppendChild(element);
                }
            }

            Result = doc;
        }
    }
}
