/*
 * Wraps the attendance-code XML text from TPAttendanceRead in a new XmlDocument by setting its
 * InnerXml, which throws on malformed XML.
 */
using SYMETRO.Processes;
using System.Xml;

namespace SYMETROInterface
{
    public class AttendanceCodes
    {
        public static XmlDocument getAttendanceCodes()
        {
            XmlDocument result = new XmlDocument();
            TPAttendanceRead tpAttendanceRead = new TPAttendanceRead();

            result.InnerXml = tpAttendanceRead.GetXmlAttendanceCodes();

            return result;
        }
    }
}
