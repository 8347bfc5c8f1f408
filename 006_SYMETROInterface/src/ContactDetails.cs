/*
 * Merges four contact XML strings from TPPersonContactInfo into one document under a response
 * root: emails, person emails, telephones and person telephones. Each string is parsed into its
 * own document, and its top element is deep-imported into the combined document and appended in a
 * fixed order.
 */
using System.Xml;

using SYMETRO.Utility;
using SYMETRO.Entities;
using SYMETRO.Processes;

namespace SYMETROInterface
{
    public class ContactDetails
    {

        /// <summary> 
        /// retrieves email and telephone contact details 
        /// </summary> 
        public static XmlDocument getContactDetails()
        {
            XmlDocument xmlDocEmail  = new XmlDocument();
            XmlDocument xmlDocEmail2 = new XmlDocument();
            XmlDocument xmlDocTelephone = new XmlDocument();
            XmlDocument xmlDocTelephone2 = new XmlDocument();

            // The combined document declares iso-8859-1 encoding and starts with an empty response
            // root that the imports fill.
            string     xmlData = "<?xml version='1.0' encoding='iso-8859-1'?><response></response>";

            XmlDocument CombinedXmlDoc = new XmlDocument();
            CombinedXmlDoc.LoadXml(xmlData     );

            XmlNode rootnode =  CombinedXmlDoc.SelectSingleNode("response");


            TPPersonContactInfo xmlData1 = new TPPersonContactInfo();

            xmlDocEmail.InnerXml = xmlData1.GetXmlEmails();
            xmlDocEmail2.InnerXml = xmlData1.GetXmlPersonEmails();
            xmlDocTelephone.InnerXml = xmlData1.GetXmlTelephones();
            xmlDocTelephone2.InnerXml = xmlData1.GetXmlPersonTelephones();


            XmlNode node = xmlDocEmail.SelectSingleNode("EmailAddresses");
            XmlNode node2 = xmlDocEmail2.SelectSingleNode("PersonEmailAddresses");
            XmlNode node3 = xmlDocTelephone2.SelectSingleNode("PersonTelephones");

            // ImportNode with deep set to true copies each subtree into the combined document's
            // ownership. Appending a node that still belongs to another document would throw.
            XmlNode impNode1 = CombinedXmlDoc.ImportNode(node, true);
            rootnode.AppendChild(impNode1);

            XmlNode impNode2 = CombinedXmlDoc.ImportNode(node2, true);
            rootnode.AppendChild(impNode2);

            // The telephone document's root is taken directly rather than selected by name, so
            // whatever its root element is gets appended as the third child.
            XmlNode impNode3 = CombinedXmlDoc.ImportNode(xmlDocTelephone.DocumentElement, true);
            rootnode.AppendChild(impNode3);

            XmlNode impNode4 = CombinedXmlDoc.ImportNode(node3, true);
            rootnode.AppendChild(impNode4);

            return CombinedXmlDoc;
        }
    }
}
