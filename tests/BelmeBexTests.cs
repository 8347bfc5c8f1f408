/*
 * Runs the BelmeBex program once per call, writing an XML message with school, credentials, type,
 * report id and extra elements to its input and parsing the XML it prints. The constructor resets
 * the database, adds school S1, sets both writeback verification settings to "0" and lays down a
 * fresh store copy, so each test starts from the same data. Reads are checked through XPath
 * values; writes are checked through the writeback reply and then through a later read or the
 * store file itself. Other tests call WritebackVerifier, AttendanceWritebackLogger and XmlBuilder
 * directly, and IncidentVerifierTests checks IncidentVerifier against report files over the same
 * store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml;
using DalbeRio.Repositories;
using SYMETROInterface;
using Xunit;

namespace Tests
{
    /// <summary>BelmeBex's Main, one message on standard input, over a store (tests/data/belmebex.xml) through the SYMETRO stand-in.</summary>
    [Collection("database")]
    public class BelmeBexTests
    {
        /// <summary>
        /// Path of this test's store copy, loaded by write tests that have no read type to show
        /// their change.
        /// </summary>
        readonly string store;

        public BelmeBexTests()
        {
            TestData.ResetDatabase();
            // Only S1 is inserted, so a message for any other school fails; its server column is
            // NULL.
            TestData.Sql("INSERT INTO schools (id, licence_key, server, database, name, la_code, establishment_number, phase_of_education) VALUES ('S1', 'K', NULL, 'school', 'School', '1', '2', 'Secondary');");
            // Both settings are "0", so the writeback verifier and logger make no server calls
            // during the runs.
            TestData.SetSetting("verify_behaviour_writebacks", "0");
            TestData.SetSetting("verify_attendance_writebacks", "0");
            store = PutStore();
        }

        /// <summary>A fresh copy of the store as SYMETRO_STORE/school.xml; returns its path.</summary>
        public static string PutStore() => TestData.PutStore("belmebex");

        static XmlDocument Call(string type, string more, string password = "secret", string school = "S1")
        {
            // The message is built by concatenation with no escaping, so `more` must already be
            // well-formed XML. The defaults, admin/secret and S1, match the setup, and the report
            // id is always R9.
            var (code, output, _) = TestData.Run("BelmeBex.exe", new string[0], "<message><school_id>" + school + "</school_id><symetro_username>admin</symetro_username><symetro_password>"
                + password + "</symetro_password><type>" + type + "</type><report_id>R9</report_id>" + more + "</message>");
            // The exit code must be 0 even for failures, because errors come back as an error
            // document.
            Assert.Equal(0, code);
            return new XmlDocument { InnerXml = output };
        }

        /// <summary>
        /// Wrapping the expression in string() makes a missing node give "" and lets concat and
        /// count results come back as text.
        /// </summary>
        static string Value(XmlNode doc, string xpath) => (string)doc.CreateNavigator().Evaluate("string(" + xpath + ")");
        /// <summary>
        /// The payload XML is escaped, so it travels as the text of a payload element and not as
        /// child elements.
        /// </summary>
        static string Payload(string xml) => "<payload>" + SecurityElement.Escape(xml) + "</payload>";
        /// <summary>
        /// Date ranges added to reads and writes that take a period.
        /// </summary>
        const string Autumn = "<start_at>2024-09-01</start_at><end_at>2024-12-31</end_at>";
        const string November = "<start_at>2024-11-01</start_at><end_at>2024-11-30</end_at>";

        [Theory]
        [InlineData("rooms", "", "/Rooms/Room[2]/Code", "LAB")]
        [InlineData("subjects", "", "/Subjects/Subject[2]/SubjectActive", "false")]
        [InlineData("photos", "", "/PersonPhotos/PersonPhoto[2]/PersonID", "102")]
        // Booleans lowercase; bullying_type only on behaviour types.
        [InlineData("lookups", "", "concat(/lookups/behaviour_types/behaviour_type[2]/bullying_type, /lookups/achievement_types/achievement_type[2]/active, count(//achievement_type/bullying_type))", "truefalse0")]
        [InlineData("extended_contact_details", "", "/response/PersonTelephones/PersonTelephone[2]/TelephoneID", "2")]
        // An unknown student (999) is skipped.
        [InlineData("user_defined_fields", "<students>101,999,102</students>", "concat(count(/udfs/udf), /udfs/udf[3]/stud, /udfs/udf[3]/val)", "3102Route 9")]
        [InlineData("user_defined_fields_employees", "<employees>1,2</employees>", "concat(/udfs/udf[2]/empl, /udfs/udf[2]/desc)", "2Bus route")]
        [InlineData("lessons", Autumn, "/Lessons/Lesson[2]/Subject", "Art")]
        [InlineData("attendance_codes", "", "/AttendanceCodes/AttendanceCode[2]/Code", "N")]
        // The store holds three records; the one without a mark is left out.
        [InlineData("attendance.lesson.read", Autumn, "concat(count(/response/LessonAttendanceExtended), /response/LessonAttendanceExtended[2]/AttendanceMark)", "2N")]
        [InlineData("behaviour", Autumn, "concat(/Behaviour/Record[2]/incident, /Behaviour/Record[2]/students/student[1]/total_points)", "Bullying7")]
        // Yearly achievement points, not behaviour points (7).
        [InlineData("achievement", Autumn, "concat(/Achievement/Record[1]/subject, /Achievement/Record[1]/students/student/total_points)", "Science1")]
        [InlineData("groups.staffjoins", "", "concat(/StaffJoins/StaffJoin[2]/GroupCode, /StaffJoins/StaffJoin[2]/EndDate)", "7B2025-07-31")]
        [InlineData("employee_hierarchy", "", "concat(count(//line_manager), //line_manager[employee_id=2]/manager_id)", "21")]
        [InlineData("batch_employees", "<report_params><active_scopes><s>employee_demographics</s></active_scopes></report_params>", "concat(count(//employee), //employee[1]/teacher_number, //employee[2]/current)", "212/34567F")]
        public void ReadBuildsTheDocumentFromTheStore(string type, string more, string xpath, string expected)
        {
            // For example, employee_hierarchy expects "21": two line_manager elements, and
            // employee 2's manager is 1.
            Assert.Equal(expected, Value(Call(type, more), xpath));
        }

        /// <summary>
        /// Two students: the first has an outcome and an outcome date, the second neither; the
        /// invalid-writeback test reuses this text with changed values.
        /// </summary>
        internal const string Behaviour = "<behaviour><employee_id>2</employee_id><type>1</type><status>1</status><location>2</location><date>2024-11-05T10:00:00</date><comment>W-77 shouting</comment>"
            + "<time>1</time><activity_type></activity_type><event_instance_id>502</event_instance_id><class_id>12</class_id><students>"
            + "<student><student_id>102</student_id><points>4</points><role>1</role><outcome>2</outcome><outcome_date>2024-11-06</outcome_date></student>"
            + "<student><student_id>101</student_id><points>1</points><role>2</role></student></students></behaviour>";
        /// <summary>
        /// One student and an empty event_instance_id.
        /// </summary>
        const string Achievement = "<behaviour><employee_id>1</employee_id><type>2</type><date>2024-11-07</date><comment>A-88 science fair</comment><activity_type>1</activity_type>"
            + "<event_instance_id></event_instance_id><class_id>11</class_id><students><student><student_id>101</student_id><points>3</points><outcome>4</outcome></student></students></behaviour>";

        [Theory]
        [InlineData("behaviour.write", Behaviour, "behaviour", November, "concat(/Behaviour/Record/comments, /Behaviour/Record/subject, /Behaviour/Record/students/student[1]/action_taken, count(//student))", "W-77 shoutingArtLetter home2")]
        [InlineData("achievement.write", Achievement, "achievement", November, "concat(/Achievement/Record/mis_id, /Achievement/Record/class, //student/total_points)", "3Year 7 A4")]
        [InlineData("behaviour.delete", "<behaviour_id>1</behaviour_id>", "behaviour", Autumn, "concat(count(//Record), //Record/mis_id)", "12")]
        [InlineData("achievement.delete", "<achievement_id>2</achievement_id>", "achievement", Autumn, "concat(count(//Record), //Record/mis_id)", "11")]
        [InlineData("attendance.lesson", "<LessonAttendances><LessonAttendance><StudentID>102</StudentID><EventInstanceID>501</EventInstanceID><AttendanceMark>N</AttendanceMark></LessonAttendance></LessonAttendances>",
            "attendance.lesson.read", Autumn, "concat(count(//LessonAttendanceExtended), //LessonAttendanceExtended[StudentID=102]/AttendanceMark)", "3N")]
        // Writes no read type shows: checked in the store file.
        [InlineData("attendance.session", "<SessionAttendances><SessionAttendance><StudentID>102</StudentID><Date>2024-10-01</Date><Session>PM</Session><AttendanceMark>N</AttendanceMark><Comments>Bus &amp; rain</Comments></SessionAttendance></SessionAttendances>",
            null, null, "//table[@name='session_attendances']/row[@StudentID=102 and @Session='PM']/@AttendanceMark", "N")]
        [InlineData("employee_absence", "<employee_absence><employee_id>2</employee_id><absence_type>1</absence_type><illness_category>2</illness_category><start_date>2024-11-11</start_date><notes>Wrist</notes></employee_absence>",
            null, null, "concat(//table[@name='employee_absences']/row[@id=3]/@notes, //row[@id=3]/@illness_category_id)", "Wrist2")]
        [InlineData("employee_absence.edit", "<employee_absence><employee_id>2</employee_id><employee_absence_id>2</employee_absence_id><absence_type>2</absence_type><start_date>2024-02-01</start_date><end_date>2024-02-02</end_date></employee_absence>",
            null, null, "concat(//table[@name='employee_absences']/row[@id=2]/@absence_type_id, //table[@name='employee_absences']/row[@id=2]/@end_date)", "22024-02-02")]
        [InlineData("employee_absence.delete", "<employee_id>1</employee_id><employee_absence_id>1</employee_absence_id>", null, null, "count(//table[@name='employee_absences']/row[@id=1])", "0")]
        public void WriteChangesWhatALaterReadReturns(string type, string change, string readType, string readMore, string xpath, string expected)
        {
            var reply = Call(type, change.EndsWith("_id>") ? change : Payload(change));   // ids as they are, payloads escaped
            // The reply must echo the report id R9 and report success as TRUE.
            Assert.Equal("R9TRUE", Value(reply, "concat(/writeback/id, /writeback/success)"));
            var read = new XmlDocument();
            // With no read type the store file is loaded to inspect its rows; otherwise a second
            // run reads through the program.
            if (readType == null) read.Load(store); else read = Call(readType, readMore);
            // For example, behaviour.delete of id 1 leaves one record, whose mis_id is 2, giving
            // "12".
            Assert.Equal(expected, Value(read, xpath));
        }

        [Theory]
        [InlineData("wrong", "rooms", "S1", "InvalidSymetroCredentialsException")]
        [InlineData("secret", "nonsense", "S1", "Invalid report type passed to Norvelor Reporting driver: nonsense")]
        [InlineData("secret", "rooms", "S2", "KeyNotFoundException")]
        public void FailureGivesAnErrorDocument(string password, string type, string school, string expected)
        {
            // Contains is used because the error text may carry more than the expected part; S2
            // fails because only S1 was inserted.
            Assert.Contains(expected, Value(Call(type, "", password, school), "/error"));
        }

        [Fact]
        public void InvalidWritebacksAnswerFalseWithTheirErrorsAndChangeNothing()
        {
            // The store text is captured first so the last line can show that no failed write
            // changed it.
            var before = File.ReadAllText(store);
            // Employee 9 and type 7 give two errors, reported in that order.
            var behaviour = Call("behaviour.write", Payload(Behaviour.Replace("<employee_id>2", "<employee_id>9").Replace("<type>1", "<type>7")));
            Assert.Equal("FALSE", Value(behaviour, "/writeback/success"));
            Assert.Equal("Invalid Behaviour: Recorded by is not an employee", Value(behaviour, "/writeback/errors/error[1]"));
            Assert.Equal("Invalid Behaviour: Behaviour type is required", Value(behaviour, "/writeback/errors/error[2]"));
            var achievement = Call("achievement.write", Payload(Achievement.Replace("<student_id>101", "<student_id>555")));
            Assert.Equal("Current student link validation error: Student 555 is not known", Value(achievement, "/writeback/errors/error[1]"));
            // A lesson attendance mark of Q is refused.
            Assert.Equal("FALSE", Value(Call("attendance.lesson", Payload("<LessonAttendances><LessonAttendance><StudentID>101</StudentID><EventInstanceID>501</EventInstanceID><AttendanceMark>Q</AttendanceMark></LessonAttendance></LessonAttendances>")), "/writeback/success"));
            // Deleting absence 2 for employee 1 is refused.
            Assert.Equal("FALSE", Value(Call("employee_absence.delete", "<employee_id>1</employee_id><employee_absence_id>2</employee_absence_id>"), "/writeback/success"));
            Assert.Equal(before, File.ReadAllText(store));
        }

        [Fact]
        public void VerifierAndLoggerAreSkippedWhenVerificationIsOff()
        {
            // With "0" neither calls the train servers (which would fail here, retried for 45 s).
            var verifier = new WritebackVerifier(new Proxy());
            // CanSaveWriteback answers true, and marking succeeds, without contacting any server.
            Assert.True(verifier.CanSaveWriteback("R9"));
            verifier.MarkWritebackAsSuccessful("R9");
            new AttendanceWritebackLogger(new Proxy()).MarkWritebackAsSuccessful("S1", new XmlDocument { InnerXml = "<message/>" });
            Assert.True(new WritebackVerifier().CanSaveWriteback("R9"));   // the constructors without a proxy too
            new AttendanceWritebackLogger().MarkWritebackAsSuccessful("S1", new XmlDocument { InnerXml = "<message/>" });
        }

        [Fact]
        public void XmlBuilderMakesOneElementPerRecordAndEntry()
        {
            var builder = new XmlBuilder(new List<Dictionary<string, string>>
            {
                new Dictionary<string, string> { ["mis_id"] = "1", ["forename"] = "A & B" },
                new Dictionary<string, string> { ["mis_id"] = "2" },
            }) { BaseElementName = "employees", ChildElementName = "employee" };
            // Build is called twice, yet the result holds one copy, so each call starts over.
            builder.Build();
            builder.Build();
            // The ampersand is escaped, and a record with fewer keys gets fewer child elements.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><employees><employee><mis_id>1</mis_id><forename>A &amp; B</forename></employee><employee><mis_id>2</mis_id></employee></employees>",
                builder.Result.OuterXml);
        }
    }

    /// <summary>006's IncidentVerifier (L4) running the verify reports of tests/data/Reports through the reporting engine.</summary>
    [Collection("symetro")]
    public class IncidentVerifierTests
    {
        [Fact]
        public void FindsIncidentsWhoseDescriptionHoldsTheIdAfterTheLastStoredId()
        {
            // IncidentVerifier reads the same store as the BelmeBex tests.
            BelmeBexTests.PutStore();
            // Where IncidentVerifier looks: the base folder's text followed by "Reports" (the test
            // host's base folder has no closing separator, a program's has).
            TestData.PutReports(AppDomain.CurrentDomain.BaseDirectory + "Reports");

            var verifier = new IncidentVerifier("srv", "school", "admin", "secret");
            // The third argument is the last stored id: a "homework" achievement is found after id
            // 0 but not after id 1.
            Assert.True(verifier.DoesIncidentExist("homework", "achievement", 0));
            Assert.False(verifier.DoesIncidentExist("homework", "achievement", 1));
            Assert.True(verifier.DoesIncidentExist("Push", "behaviour", 1));
            Assert.False(verifier.DoesIncidentExist("Talking", "behaviour", 1));
            // An incident type other than behaviour or achievement throws.
            Assert.Throws<Exception>(() => verifier.DoesIncidentExist("x", "attendance", 0));
            // A wrong password throws an Exception whose message holds the login failure.
            Assert.Contains("Login to SYMETRO failed", Assert.Throws<Exception>(() => new IncidentVerifier("srv", "school", "admin", "no").DoesIncidentExist("x", "behaviour", 0)).Message);
        }
    }
}
