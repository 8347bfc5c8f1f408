/*
 * Reads lesson attendance from the SYMETRO third-party processes for a date range, and writes
 * session or lesson attendance back to them. getLessonAttendance parses the raw response and
 * copies only the marked records into a new response document. The XmlNode write methods take a
 * payload and a school_id from the node and pass the payload to the matching string overload,
 * which calls TPAttendanceWrite. Only a successful write is recorded through the shared static
 * logger.
 */
using System;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;
using ThirdPartyProcesses;
using System.Net;

namespace SYMETROInterface
{
    /// <summary>
    /// Reads lesson attendance, and writes session and lesson attendance back, through the SYMETRO
    /// third-party processes.
    /// </summary>
    public class Attendance
    {
        /// <summary>
        /// Shared by both XmlNode write methods and never created here, so it must be assigned
        /// before any writeback can succeed.
        /// </summary>
        public static AttendanceWritebackLogger AttendanceWritebackLogger;

        public static XmlDocument getLessonAttendance(DateTime start, DateTime end)
        {
            /* Create data */
            TPAttendanceRead super = new TPAttendanceRead();
            String response = super.GetXmlLessonAttendancesExtended(0, 0, start, end);

            /* Load into XML Doc  */
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.InnerXml = response;
            response = "";

            // GetElementsByTagName matches at any depth below the root, not only direct children.
            XmlNodeList attendances = xmlDoc.DocumentElement.GetElementsByTagName("LessonAttendanceExtended");

            XmlDocument d = new XmlDocument();
            String docString = "<?xml version='1.0' encoding='utf-8'?><response></response>";
            d.LoadXml(docString);

            XmlNode att = d.SelectSingleNode("response");

            foreach (XmlNode attendance in attendances)
            {
                // An empty AttendanceMark drops the record, so unmarked lessons never reach the
                // output; every matched element needs an AttendanceMark child, because the indexer
                // returns null otherwise.
                if (attendance["AttendanceMark"].InnerText != "")
                {
                    // ImportNode makes a deep copy owned by d; appending a node from xmlDoc
                    // directly would throw, because that node belongs to another document.
                    XmlNode imported = d.ImportNode(attendance, true);
                    att.AppendChild(imported);
                }
            }

            return d;
        }

        public static bool writeSessionAttendance(XmlNode attendanceNode)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // The payload holds XML as text. Parsing it here makes a malformed payload throw
            // before anything is written, and the string overload then gets xmlDoc's re-serialised
            // form.
            String data = attendanceNode.SelectSingleNode("payload").InnerText;
            xmlDoc.InnerXml = data;

            String schoolId = attendanceNode.SelectSingleNode("school_id").InnerText;

            bool success = writeSessionAttendance(xmlDoc.InnerXml);

            if (success)
            {
                AttendanceWritebackLogger.MarkWritebackAsSuccessful(schoolId, attendanceNode);
            }

            return success;
        }

        public static bool writeLessonAttendance(XmlNode attendanceNode)
        {
            XmlDocument xmlDoc = new XmlDocument();

            String data = attendanceNode.SelectSingleNode("payload").InnerText;
            xmlDoc.InnerXml = data;

            String schoolId = attendanceNode.SelectSingleNode("school_id").InnerText;

            bool success = writeLessonAttendance(xmlDoc.InnerXml);

            if (success)
            {
                AttendanceWritebackLogger.MarkWritebackAsSuccessful(schoolId, attendanceNode);
            }

            return success;
        }

        public static bool writeSessionAttendance(String xml)
        {
            TPAttendanceWrite super = new TPAttendanceWrite();
            return super.WriteSessionAttendances(xml);
        }

        public static bool writeLessonAttendance(String xml)
        {
            TPAttendanceWrite super = new TPAttendanceWrite();
            return super.WriteLessonAttendances(xml);
        }

    }
}
