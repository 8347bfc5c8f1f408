/*
 * Fetches the lessons between two dates from TPAttendanceRead.GetXMLLessons and parses the
 * returned XML string into a new XmlDocument.
 */
using System;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;
using ThirdPartyProcesses;
using ApplicationDatabaseLibrary;

namespace SYMETROInterface
{
    public class Lessons
    {
        public static XmlDocument getLessons(DateTime start, DateTime end)
        {
            XmlDocument xmlOutput = new XmlDocument();

            TPAttendanceRead tp = new TPAttendanceRead();

            xmlOutput.InnerXml = tp.GetXMLLessons(start, end);

            return xmlOutput;
        }
    }
}
