/*
 * Fetches the student timetable XML from TPTimetable, from a fixed start date up to the current
 * time with a zero first argument, and parses it into a new XmlDocument.
 */
using System;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;
using ApplicationDatabaseLibrary;
using ThirdPartyProcesses;

namespace SYMETROInterface
{
    public class Timetable
    {
        public static XmlDocument getTimetable()
        {
            XmlDocument xmlOutput = new XmlDocument();

            TPTimetable timetable = new TPTimetable();

            xmlOutput.InnerXml = timetable.GetXmlStudentTimetable(0, DateTime.Parse("2015-10-01"), DateTime.Now);

            return xmlOutput;
        }
    }
}
