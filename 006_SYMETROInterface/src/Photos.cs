/*
 * Gets person photos: getPhotos parses the XML string from TPPerson.GetXmlPersonPhotos into a new
 * document, and Base64ToImage turns one base64 string into raw bytes.
 */
using System;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;
using ThirdPartyProcesses;
using ApplicationDatabaseLibrary;

namespace SYMETROInterface
{
    public class Photos
    {
        public static XmlDocument getPhotos()
        {
            XmlDocument xmlOutput = new XmlDocument();

            TPPerson person = new TPPerson();

            xmlOutput.InnerXml = person.GetXmlPersonPhotos();

            return xmlOutput;
        }

        public static byte[] Base64ToImage(string base64String)
        {
            return Convert.FromBase64String(base64String);
        }
    }
}
