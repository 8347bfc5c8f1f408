/*
 * Parses the rooms XML text produced by TPRoom into a fresh XmlDocument through its InnerXml
 * setter.
 */
using SYMETRO.Processes;
using System.Xml;

namespace SYMETROInterface
{
    public class Rooms
    {
        public static XmlDocument getRooms()
        {
            XmlDocument result = new XmlDocument();
            TPRoom tpRoom = new TPRoom();

            result.InnerXml = tpRoom.GetXmlRooms();

            return result;
        }
    }
}
