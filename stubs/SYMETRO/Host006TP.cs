// Part of the stand-in for the SYMETRO host: the third-party (TP) XML readers and
// the attendance writer, answering from and writing to the store's tables (Host006Data.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SYMETRO.Entities;

namespace SYMETRO.Processes
{
    public class TPRoom
    {
        public TPRoom() { }
        public string GetXmlRooms() => Data.Doc("Rooms", "Room", Data.Rows("rooms"));
    }

    public class TPSchool
    {
        public TPSchool() { }
        /// <summary>The school rows changed on or after the date (rows without Changed always count).</summary>
        public string GetXmlChangedSchool(DateTime since) =>
            Data.Doc("Schools", "School", Data.Rows("school").Where(r => r.S("Changed") == "" || r.D("Changed") >= since));
    }

    public class TPPerson
    {
        public TPPerson() { }
        public string GetXmlPersonPhotos() => Data.Doc("PersonPhotos", "PersonPhoto", Data.Rows("person_photos"));
    }

    public class TPPersonContactInfo
    {
        public TPPersonContactInfo() { }
        public string GetXmlEmails() => Data.Doc("EmailAddresses", "EmailAddress", Data.Rows("emails"));
        public string GetXmlPersonEmails() => Data.Doc("PersonEmailAddresses", "PersonEmailAddress", Data.Rows("person_emails"));
        public string GetXmlTelephones() => Data.Doc("Telephones", "Telephone", Data.Rows("telephones"));
        public string GetXmlPersonTelephones() => Data.Doc("PersonTelephones", "PersonTelephone", Data.Rows("person_telephones"));
    }

    public class TPAttendanceRead
    {
        public TPAttendanceRead() { }
        public string GetXmlAttendanceCodes() => Data.Doc("AttendanceCodes", "AttendanceCode", Data.Rows("attendance_codes"));

        internal static IEnumerable<XmlElement> Lessons(DateTime start, DateTime end) =>
            Data.Rows("lessons").Where(l => Data.Between(l.D("Start"), start, end));
        /// <summary>The lessons starting between the two times.</summary>
        public string GetXMLLessons(DateTime start, DateTime end) => Data.Doc("Lessons", "Lesson", Lessons(start, end));

        /// <summary>
        /// The lesson attendance records of the lessons starting between the two times, each with
        /// its lesson's columns; student and eventInstance narrow them to one (0: any).
        /// </summary>
        public string GetXmlLessonAttendancesExtended(int student, int eventInstance, DateTime start, DateTime end)
        {
            var lessons = Lessons(start, end).ToDictionary(l => l.I("EventInstanceID"));
            var rows = Data.Rows("lesson_attendances").Where(a => lessons.ContainsKey(a.I("EventInstanceID"))
                && (student == 0 || a.I("StudentID") == student) && (eventInstance == 0 || a.I("EventInstanceID") == eventInstance));
            return Data.Doc("LessonAttendancesExtended", "LessonAttendanceExtended", rows,
                a => lessons[a.I("EventInstanceID")].Attributes.Cast<XmlAttribute>());
        }
    }

    public class TPTimetable
    {
        public TPTimetable() { }
        /// <summary>The lessons between the two times that the student has an attendance record for (0: every lesson).</summary>
        public string GetXmlStudentTimetable(int student, DateTime start, DateTime end) =>
            Data.Doc("StudentTimetable", "Lesson", TPAttendanceRead.Lessons(start, end).Where(l => student == 0 ||
                Data.Rows("lesson_attendances").Any(a => a.I("EventInstanceID") == l.I("EventInstanceID") && a.I("StudentID") == student)));
    }

    /// <summary>
    /// Writes attendance marks: &lt;SessionAttendances&gt;&lt;SessionAttendance&gt; with StudentID, Date,
    /// Session (AM/PM) and AttendanceMark, or &lt;LessonAttendances&gt;&lt;LessonAttendance&gt; with StudentID,
    /// EventInstanceID and AttendanceMark. A mark must be an attendance code (or empty, clearing it),
    /// the student and lesson must exist; one bad record writes nothing and gives false.
    /// </summary>
    public class TPAttendanceWrite
    {
        public TPAttendanceWrite() { }
        public bool WriteSessionAttendances(string xml) =>
            Write(xml, "session_attendances", new[] { "StudentID", "Date", "Session" }, r => r["Session"] == "AM" || r["Session"] == "PM");
        public bool WriteLessonAttendances(string xml) =>
            Write(xml, "lesson_attendances", new[] { "StudentID", "EventInstanceID" }, r => Data.Row("lessons", "EventInstanceID", int.Parse(r["EventInstanceID"])) != null);

        static bool Write(string xml, string table, string[] key, Func<Dictionary<string, string>, bool> valid)
        {
            var d = new XmlDocument();
            d.LoadXml(xml);
            var records = d.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Select(e => e.ChildNodes.OfType<XmlElement>().ToDictionary(c => c.Name, c => c.InnerText.Trim())).ToList();
            var codes = new HashSet<string>(Data.Rows("attendance_codes").Select(c => c.S("Code")));
            foreach (var r in records)
            {
                if (key.Any(k => !r.ContainsKey(k) || r[k] == "") || !r.ContainsKey("AttendanceMark")) return false;
                if (!int.TryParse(r["StudentID"], out int student) || Data.Row("students", "id", student) == null) return false;
                if (key.Contains("EventInstanceID") && !int.TryParse(r["EventInstanceID"], out _)) return false;
                if (key.Contains("Date") && Data.Date(r["Date"]) == DateTime.MinValue) return false;
                if (r["AttendanceMark"] != "" && !codes.Contains(r["AttendanceMark"]) || !valid(r)) return false;
            }
            foreach (var r in records)
            {
                var row = Data.Rows(table).FirstOrDefault(x => key.All(k => k == "Date" ? x.D(k) == Data.Date(r[k]) : x.S(k) == r[k]))
                          ?? Data.Add(table, key.SelectMany(k => new object[] { k, k == "Date" ? (object)Data.Date(r[k]) : r[k] }).ToArray());
                row.SetAttribute("AttendanceMark", r["AttendanceMark"]);
            }
            Data.Save();
            return true;
        }
    }
}
