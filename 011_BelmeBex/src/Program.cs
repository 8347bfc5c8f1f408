/*
 * Runs one reporting or writeback command against the SYMETRO system: Main reads an XML command
 * from standard input, runApiCall handles it, and the resulting XML is printed to standard output.
 * runApiCall pulls the school, credentials and command type from the message, looks up the
 * school's server and database, logs in, then switches on the type to either fetch data or write
 * records. Each branch either replaces the result document with one from a helper class or loads a
 * small writeback reply carrying the caller's report id and a TRUE/FALSE success flag. Any
 * exception in runApiCall is reported to Bugsnag and turned into an error document, and the
 * SYMETRO session is logged out on both the normal and the failing path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
using Bugsnag.Clients;
using SYMETROInterface;
using DalbeRio.Exceptions;
using DalbeRio.Repositories;

namespace BelmeBex
{
    /// <summary>
    /// Entry point for the process; all state lives in locals or in the static helper classes it
    /// calls.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Handles exactly one command per run and always returns 0, so callers must read the
        /// printed XML, not the exit code, to tell success from failure.
        /// </summary>
        static int Main(string[] args)
        {
            Http.SetCipher(); //Cheeky hack to set support for TLS, TLS 1.1 and TLS 1.2

            // ReadLine returns only the first line, so the whole command document must arrive on a
            // single line.
            string xml = Console.ReadLine();

            // The SYMETRO assembly resolver is registered before runApiCall, which is the first place
            // the SYMETRO types are used.
            SYMETRODllResolution.AddSYMETRODllResolution();

            // Parsing happens here, outside runApiCall's try block, so malformed input throws out
            // of Main instead of producing an error reply.
            XmlDocument command = new XmlDocument() { InnerXml = xml };
            XmlDocument result = runApiCall(command);

            // Printed as one string, so the caller receives the whole reply on standard output in
            // one write.
            Console.WriteLine(result.InnerXml);
            return 0;
        }

        /// <summary>
        /// Logs in with fixed connection values and prints progress markers to the console; Main
        /// does not call it.
        /// </summary>
        public static void debug()
        {
            Console.WriteLine("Logging in");
            if (LoginHelper.SIMSlogin(".\\SIMSSQL", "engga", "demo_user", "<password>"))
                Console.WriteLine("Logged in");

            Console.WriteLine("Running command");

            Console.WriteLine("Output ====");
        }


        /// <summary>
        /// Every step, including reading the message fields, sits inside one try block, so any
        /// failure (a missing node, a bad date, a failed login) becomes an error document rather
        /// than an exception.
        /// </summary>
        public static XmlDocument runApiCall(XmlDocument command)
        {
            try
            {
                // SelectSingleNode returns null when an element is absent, and reading InnerText
                // on that null throws, which the catch block turns into an error reply.
                XmlNode schoolId = command.SelectSingleNode("/message/school_id");
                XmlNode symetroUsername = command.SelectSingleNode("/message/symetro_username");
                XmlNode symetroPassword = command.SelectSingleNode("/message/symetro_password");

                Database db = new Database();

                // The returned dictionary must hold "server" and "database" entries; a missing key
                // throws KeyNotFoundException at the login call below.
                Dictionary<string, string> schoolConfig = db.getSchoolConfigDetails(schoolId.InnerText);

                XmlNode type = command.SelectSingleNode("/message/type");
                // report_id is read for every type but only used by the writeback branches, where
                // it is echoed back so the caller can match the reply to its request.
                XmlNode reportId = command.SelectSingleNode("/message/report_id");

                // One proxy instance is shared by the duplicate-write verifier and the attendance
                // writeback logger.
                Proxy proxy = new Proxy();

                WritebackVerifier writebackVerifier = new WritebackVerifier(proxy);
                // The logger is set on a static member of Attendance, so it is in place before
                // either attendance write branch runs.
                Attendance.AttendanceWritebackLogger = new AttendanceWritebackLogger(proxy);


                // Any earlier session is closed first so the login below always uses this
                // message's credentials.
                LoginHelper.Logout();
                // Server and database come from the school's stored configuration, while the
                // username and password come from the message itself.
                if (!LoginHelper.SIMSlogin(schoolConfig["server"], schoolConfig["database"], symetroUsername.InnerText, symetroPassword.InnerText))
                {
                    throw new InvalidSymetroCredentialsException();
                }

                // Starts as an empty document; data branches replace it, and writeback branches
                // fill it through LoadXml.
                XmlDocument xml = new XmlDocument();
                // Lower-casing makes the type match case-insensitive, so "Rooms" and "ROOMS" both
                // reach the rooms branch.
                switch (type.InnerText.ToLower())
                {
                    case "user_defined_fields":
                        xml = UserDefinedFields.GetFields(command.SelectSingleNode("/message/students").InnerText);
                        break;

                    case "user_defined_fields_employees":
                        xml = UserDefinedFieldsEmployees.GetFields(command.SelectSingleNode("/message/employees").InnerText);
                        break;

                    case "extended_contact_details":
                        xml = ContactDetails.getContactDetails();
                        break;

                    case "rooms":
                        xml = Rooms.getRooms();
                        break;
                    case "behaviour":
                        XmlNode startDate = command.SelectSingleNode("/message/start_at");
                        XmlNode endDate = command.SelectSingleNode("/message/end_at");
                        // DateTime.Parse uses the current culture; an unparsable start_at or
                        // end_at throws FormatException and yields an error reply.
                        xml = Behaviour.getBehaviour(DateTime.Parse(startDate.InnerText), DateTime.Parse(endDate.InnerText));
                        break;

                    case "behaviour.delete":
                        // behaviour_id must be an integer; the boolean outcome maps straight to
                        // the success flag, and the reply carries report_id, not the behaviour id.
                        if (Behaviour.deleteBehaviourRecord(int.Parse(command.SelectSingleNode("/message/behaviour_id").InnerText)))
                        {
                            // Escape replaces markup characters with entities, so a report id of
                            // "a&b" is written as "a&amp;b" and cannot break the reply.
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                        }
                        else
                        {
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success></writeback>");
                        }
                        break;

                    case "achievement":
                        XmlNode startDate1 = command.SelectSingleNode("/message/start_at");
                        XmlNode endDate1 = command.SelectSingleNode("/message/end_at");
                        xml = Behaviour.getAchievement(DateTime.Parse(startDate1.InnerText), DateTime.Parse(endDate1.InnerText));
                        break;

                    case "achievement.delete":
                        if (Behaviour.deleteAchievementRecord(int.Parse(command.SelectSingleNode("/message/achievement_id").InnerText)))
                        {
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                        }
                        else
                        {
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success></writeback>");
                        }
                        break;

                    case "behaviour.write":
                        XmlNode node = command.SelectSingleNode("/message/payload");
                        // A report id the verifier will not save again is answered with success
                        // TRUE plus duplicate TRUE, and nothing is written.
                        if (!writebackVerifier.CanSaveWriteback(reportId.InnerText))
                        {
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success><duplicate>TRUE</duplicate></writeback>");
                        }
                        else
                        {
                            // A null list means the save succeeded; any non-null list, even an
                            // empty one, means it failed.
                            List<string> errors = Behaviour.saveBehaviourRecord(node.InnerXml);
                            if (errors == null)
                            {
                                // The report id is marked only after a successful save, so a
                                // failed attempt can be sent again and will not be treated as a
                                // duplicate.
                                writebackVerifier.MarkWritebackAsSuccessful(reportId.InnerText);
                                xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                            }
                            else
                            {
                                // An empty error list still produces an errors element; for errors
                                // "x" and "y" the result is
                                // <errors><error>x</error><error>y</error></errors>.
                                string errorsXml = "<errors/>";
                                if (errors.Count > 0)
                                {
                                    // Error strings are escaped, so markup characters in them stay
                                    // text.
                                    IEnumerable<string> errorsWrapped = errors.Select(error => "<error>" + SecurityElement.Escape(error) + "</error>");
                                    errorsXml = "<errors>" + string.Join("", errorsWrapped) + "</errors>";
                                }

                                xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success>" + errorsXml + "</writeback>");
                            }
                        }
                        break;

                    case "achievement.write":
                        XmlNode node1 = command.SelectSingleNode("/message/payload");
                        // Same duplicate check, save, mark and reply sequence as behaviour.write,
                        // applied to achievement records.
                        if (!writebackVerifier.CanSaveWriteback(reportId.InnerText))
                        {
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success><duplicate>TRUE</duplicate></writeback>");
                        }
                        else
                        {
                            List<string> errors = Behaviour.saveAchievementRecord(node1.InnerXml);
                            if (errors == null)
                            {
                                writebackVerifier.MarkWritebackAsSuccessful(reportId.InnerText);
                                xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                            }
                            else
                            {
                                string errorsXml = "<errors/>";
                                if (errors.Count > 0)
                                {
                                    IEnumerable<string> errorsWrapped = errors.Select(error => "<error>" + SecurityElement.Escape(error) + "</error>");
                                    errorsXml = "<errors>" + string.Join("", errorsWrapped) + "</errors>";
                                }

                                xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success>" + errorsXml + "</writeback>");
                            }
                        }
                        break;

                    case "subjects":
                        xml = Subjects.getSubjects();
                        break;

                    case "photos":
                        xml = Photos.getPhotos();
                        break;

                    case "lookups":
                        xml = Lookups.getLookups();
                        break;

                    case "groups.staffjoins":
                        xml = Groups.getStaffJoins();
                        break;

                    case "lessons":
                        XmlNode start = command.SelectSingleNode("/message/start_at");
                        XmlNode end = command.SelectSingleNode("/message/end_at");
                        xml = Lessons.getLessons(DateTime.Parse(start.InnerText), DateTime.Parse(end.InnerText));
                        break;

                    case "attendance_codes":
                        xml = AttendanceCodes.getAttendanceCodes();
                        break;

                    case "attendance.lesson.read":
                        XmlNode dateFrom = command.SelectSingleNode("/message/start_at");
                        XmlNode dateTo = command.SelectSingleNode("/message/end_at");

                        xml = Attendance.getLessonAttendance(DateTime.Parse(dateFrom.InnerText),
                            DateTime.Parse(dateTo.InnerText));
                        break;

                    case "attendance.session":
                        // The whole message element is passed, so the attendance writer reads its
                        // own fields from it.
                        if (Attendance.writeSessionAttendance(command.SelectSingleNode("/message")))
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                        else
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success></writeback>");
                        break;

                    case "attendance.lesson":
                        if (Attendance.writeLessonAttendance(command.SelectSingleNode("/message")))
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                        else
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success></writeback>");
                        break;



                    case "employee_absence":
                        // InnerXml passes the payload's child markup as a string, without the
                        // payload element itself.
                        if (EmployeeAbsence.writeEmployeeAbsence(command.SelectSingleNode("/message/payload").InnerXml))
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                        else
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success></writeback>");
                        break;

                    case "employee_absence.edit":
                        if (EmployeeAbsence.editEmployeeAbsence(command.SelectSingleNode("/message/payload").InnerXml))
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                        else
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success></writeback>");
                        break;

                    case "employee_absence.delete":
                        XmlNode employeeAbsenceId = command.SelectSingleNode("/message/employee_absence_id");
                        XmlNode employeeId = command.SelectSingleNode("/message/employee_id");

                        // Both ids must be integers; the absence id is parsed first, so a bad
                        // value there throws before the employee id is read.
                        int employee_absence_id = int.Parse(employeeAbsenceId.InnerText);
                        if (EmployeeAbsence.deleteEmployeeAbsence(int.Parse(employeeId.InnerText), employee_absence_id))
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>TRUE</success></writeback>");
                        else
                            xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><writeback><id>" + SecurityElement.Escape(reportId.InnerText) + "</id><success>FALSE</success></writeback>");
                        break;



                    case "employee_hierarchy":
                        xml = EmployeeHierarchy.getEmployeeHierarchy();
                        break;

                    case "batch_employees":
                        // Each child of active_scopes contributes its text as one scope, so
                        // <active_scopes><s>a</s><s>b</s></active_scopes> gives the list ["a",
                        // "b"].
                        XmlNode activeScopesNode = command.SelectSingleNode("/message/report_params/active_scopes");
                        var scopes = activeScopesNode.ChildNodes
                            .Cast<XmlNode>()
                            .Select(item => item.InnerText)
                            .ToList();

                        XmlBuilder builder = new XmlBuilder(new Employees(scopes).FetchAllEmployees());
                        // The element names are set before Build, and Result is read only after
                        // Build has run.
                        builder.BaseElementName = "employees";
                        builder.ChildElementName = "employee";
                        builder.Build();

                        xml = builder.Result;
                        break;

                    default:
                        // An unknown type throws after login, so the reply is an error document
                        // naming the lower-cased type, and the catch block logs out.
                        throw new GeneralException("Invalid report type passed to Norvelor Reporting driver: " + type.InnerText.ToLower());
                }

                // A successful report logs out before returning, so the SYMETRO session is closed on
                // every normal exit.
                LoginHelper.Logout();
                return xml;
            }
            catch (Exception e)
            {
                // The exception is sent to Bugsnag before the session is closed and the error
                // reply is built.
                BaseClient b = new BaseClient("YOUR_BUGSNAG_API_KEY");
                b.Notify(e);

                // Logging out here covers failures after a successful login, such as a bad date or
                // an unknown type.
                LoginHelper.Logout();
                XmlDocument xml = new XmlDocument();

                // e.ToString includes the exception type, message and stack trace; escaping keeps
                // any markup characters in them as text inside the error element.
                xml.LoadXml("<?xml version='1.0' encoding='utf-8'?><error>" + SecurityElement.Escape(e.ToString()) + "</error>");
                return xml;

            }
        }
    }
}
