/*
 * Converts SYMETRO behaviour data to and from XML. Two readers turn the incidents and achievements
 * in a date range into XML documents. For each summary they load the full detail, and for each
 * linked student they reload that student's behaviour to get a points total. Two writers parse an
 * XML request, load the lookup caches and build a negative or positive behaviour. They put the
 * first student on the maintainer's current link and the rest on new links, then validate and
 * save. The static Errors list is shared by both writers: each save clears it, fills it and
 * returns it on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

using SYMETRO.Entities;
using SYMETRO.Processes;

namespace SYMETROInterface
{
    //#############################################

    public class Behaviour
    {
        /// <summary>
        /// Holds the messages from the latest save attempt. It is created on first use and cleared
        /// at the start of each persist call. Because it is static, a list returned from an earlier
        /// failed save is the same instance and is emptied by the next save from any caller.
        /// </summary>
        public static List<string> Errors { get; set; }

        /// <summary> 
        /// Retrieve a list of behaviours
        /// </summary> 
        public static XmlDocument getBehaviour(DateTime startAt, DateTime endAt)
        {
            // Return a new xml document: Behaviours
            XmlDocument doc = new XmlDocument();

            // The writer fills this buffer, and its bytes are read back only after the writer has
            // been closed. CloseOutput is left at its default of false, so the stream stays open
            // for that read.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings();
            // UTF-8 without a byte-order mark, so the bytes decoded into a string below carry no
            // mark character ahead of the XML declaration.
            settings.Encoding = new UTF8Encoding(false);
            // Document conformance makes the writer require a single root element and emit an XML
            // declaration.
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.Indent = true;

            using (XmlWriter output = XmlWriter.Create(ms, settings))
            {
                // Root element. Each incident becomes one Record child, so a range with no
                // incidents yields an empty Behaviour element.
                output.WriteStartElement("Behaviour");

                // calls database
                BehaviourIncidentBrowse browse = new BehaviourIncidentBrowse();
                // Only the date range comes from the caller; the four leading arguments are fixed
                // at zero.
                browse.Populate(0, 0, 0, 0, startAt, endAt);

                // Person Detaild
                BehaviourIncidentDetail detail = new BehaviourIncidentDetail();
                // One detail object and one ID entity are reused for every summary. Each pass
                // overwrites the ID and repopulates the detail, so all values must be read within
                // the same iteration.
                IIDEntity entity = new BehaviourIncidentSummary();

                foreach (BehaviourIncidentSummary summary in browse.BehaviourIncidentSummarys.Value)
                {
                    // If loading a summary's detail throws NullReferenceException, that record is
                    // left out of the output and the loop moves on. Any other exception type
                    // propagates and ends the whole call.
                    try
                    {
                        entity.ID = summary.ID;
                        detail.Populate(entity);
                    }
                    catch (NullReferenceException e)
                    {
                        continue;
                    }

                    // Details from summary
                    string academicyear = summary.AcademicYear;
                    string nType        = summary.Type;
                    string location     = summary.Location;
                    // "O" is the round-trip ISO 8601 format, which keeps fractional seconds and
                    // the offset or kind information.
                    string eventdate    = summary.EventDate.ToString("O");
                    string comments     = summary.Comments;
                    string status       = summary.Status;

                    // Details from detail
                    string recordedon = detail.NegativeBehaviour.OutcomeRecordDate.ToString("O");
                    string subject = detail.NegativeBehaviour.Subject;
                    string groupName = detail.NegativeBehaviour.ClassGroup.Description;

                    // Record layout: scalar fields first, then an employees list of staff IDs,
                    // then a students list with per-student points and outcome data.
                    output.WriteStartElement("Record");
                    output.WriteElementString("mis_id", entity.ID.ToString());
                    output.WriteElementString("academic_year", academicyear);
                    output.WriteElementString("incident", nType);
                    output.WriteElementString("location", location);
                    output.WriteElementString("date", eventdate);
                    output.WriteElementString("comments", comments);
                    output.WriteElementString("status", status);
                    output.WriteElementString("recorded_on", recordedon);
                    output.WriteElementString("subject", subject);
                    output.WriteElementString("class", groupName);

                    output.WriteStartElement("employees");

                    // Each staff link contributes one employee_id. An incident with no staff links
                    // still gets an empty employees element.
                    foreach (BehaviourStaffLink staff in detail.NegativeBehaviour.StaffLinks)
                    {
                        string staff_id = staff.PersonSummary.ID.ToString();
                        output.WriteElementString("employee_id", staff_id);
                    }

                    // Closes employees.
                    output.WriteEndElement();

                    output.WriteStartElement("students");

                    foreach (BehaviourStudentLink student in detail.NegativeBehaviour.StudentLinks.Value)
                    {
                        // For some reason we need to reload the info incase almost all the data are null
                        MaintainBehaviourDetails maintainDetail = new MaintainBehaviourDetails();
                        // A fresh maintainer per student loads that person's behaviour history.
                        // The link supplies this incident's points and outcome, while the
                        // maintainer supplies the running total.
                        maintainDetail.LoadBehaviourDetails(new PersonID(student.StudentSummary.PersonID));

                        string student_id = student.StudentSummary.ID.ToString();
                        string points = student.EventPoints.ToString();
                        // Sums the student's negative points from the cache's minimum database
                        // date to the end of the current academic year. The total therefore covers
                        // all earlier years as well, not only this incident.
                        string total_points = maintainDetail.StudentBehaviour.NegativeBehaviours.GetBehaviourPointsYearly
                            (maintainDetail.StudentBehaviour.PersonSummary.PersonID, SYMETRO.Entities.Cache.DBMinDate, SYMETRO.Entities.StudentCache.CurrentAcademicYear.EndDate).ToString();
                        string action_Date = student.OutcomeDate.ToString("O");
                        string role = student.RoleAttribute.ToString();
                        // parents_informed is "Yes" only when a communication is attached to the
                        // link. action_taken stays an empty string when no outcome is set, so both
                        // elements are always written.
                        string comms = "No";
                        string action_Taken = "";

                        if(student.Communication != null)
                        {
                            comms = "Yes";
                        }

                        if (student.Outcome != null)
                        {
                            action_Taken = student.Outcome.Description;
                        }

                        // One student element per link, with fields written in a fixed order that
                        // consumers may rely on.
                        output.WriteStartElement("student");
                        output.WriteElementString("student_id", student_id);
                        output.WriteElementString("points", points);
                        output.WriteElementString("total_points", total_points);
                        output.WriteElementString("parents_informed", comms);
                        output.WriteElementString("role", role);
                        output.WriteElementString("action_date", action_Date);
                        output.WriteElementString("action_taken", action_Taken);
                        output.WriteEndElement();
                    }

                    // The first call closes students and the second closes Record, leaving the
                    // root open for the next incident.
                    output.WriteEndElement();
                    output.WriteEndElement();
                }

                // Closes the root element. WriteEndDocument would also close any element still
                // left open.
                output.WriteEndElement();
                output.WriteEndDocument();

                // Flushing pushes buffered output into the memory stream before ToArray reads it
                // below. The using block then disposes the writer again.
                output.Flush();
                output.Close();
            }

            // Encode to UTF-8 and move the data from the memory to the xmldoc
            doc.InnerXml = Encoding.UTF8.GetString(ms.ToArray());

            return doc;
        }

        /// <summary> 
        /// Retrieve a list of Achievements
        /// </summary> 
        public static XmlDocument getAchievement(DateTime startAt, DateTime endAt)
        {
            // Return a new xml document: Achievements
            XmlDocument doc = new XmlDocument();

            // Same buffered-writer setup as the incident reader, but the root element here is
            // Achievement.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.Indent = true;

            using (XmlWriter output = XmlWriter.Create(ms, settings))
            {
                output.WriteStartElement("Achievement");

                // calls database
                AchievementBrowse browse = new AchievementBrowse();
                // Two zero arguments plus the caller's date range, where the incident browse takes
                // four zeros.
                browse.Populate(0, 0, startAt, endAt);

                // Person Detaild
                AchievementDetail detail = new AchievementDetail();
                // The ID entity and detail are reused across summaries exactly as in the incident
                // reader.
                IIDEntity entity = new AchievementSummary();

                foreach (AchievementSummary summary in browse.AchievementSummarys.Value)
                {
                    // An achievement whose detail load throws NullReferenceException is skipped;
                    // other exceptions end the call.
                    try
                    {
                        entity.ID = summary.ID;
                        detail.Populate(entity);
                    }
                    catch (NullReferenceException e)
                    {
                        continue;
                    }

                    // Details from summary
                    string nType = summary.Type;
                    string eventdate = summary.EventDate.ToString("O");
                    // The summary's Description is written under a description element.
                    // Achievement records carry no academic year, location or status.
                    string comments = summary.Description;

                    // Details from detail
                    string recordedon = detail.PositiveBehaviour.OutcomeRecordDate.ToString("O");
                    string subject = detail.PositiveBehaviour.Subject;
                    string groupName = detail.PositiveBehaviour.ClassGroup.Description;

                    output.WriteStartElement("Record");
                    output.WriteElementString("mis_id", entity.ID.ToString());
                    output.WriteElementString("type", nType);
                    output.WriteElementString("date", eventdate);
                    output.WriteElementString("description", comments);
                    output.WriteElementString("recorded_on", recordedon);
                    output.WriteElementString("subject", subject);
                    output.WriteElementString("class", groupName);

                    output.WriteStartElement("employees");

                    // Staff links are written the same way as for incidents: one employee_id each.
                    foreach (BehaviourStaffLink staff in detail.PositiveBehaviour.StaffLinks)
                    {
                        string staff_id = staff.PersonSummary.ID.ToString();
                        output.WriteElementString("employee_id", staff_id);
                    }

                    output.WriteEndElement();

                    output.WriteStartElement("students");

                    foreach (BehaviourStudentLink student in detail.PositiveBehaviour.StudentLinks.Value)
                    {
                        // For some reason we need to reload the info incase almost all the data are null
                        MaintainBehaviourDetails maintainDetail = new MaintainBehaviourDetails();
                        // The student's behaviour history is reloaded per link, as in the incident
                        // reader.
                        maintainDetail.LoadBehaviourDetails(new PersonID(student.StudentSummary.PersonID));

                        string student_id = student.StudentSummary.ID.ToString();
                        string points = student.EventPoints.ToString();
                        // Totals positive points over the same range, from the minimum database
                        // date to the end of the current academic year.
                        string total_points = maintainDetail.StudentBehaviour.PositiveBehaviours.GetBehaviourPointsYearly
                            (maintainDetail.StudentBehaviour.PersonSummary.PersonID, SYMETRO.Entities.Cache.DBMinDate, SYMETRO.Entities.StudentCache.CurrentAcademicYear.EndDate).ToString();
                        string action_Date = student.OutcomeDate.ToString("O");
                        // Achievement students carry no role element, unlike incident students.
                        string comms = "No";
                        string action_Taken = "";

                        if (student.Communication != null)
                        {
                            comms = "Yes";
                        }

                        if (student.Outcome != null)
                        {
                            action_Taken = student.Outcome.Description;
                        }

                        // The student element has the same layout as for incidents, minus role.
                        output.WriteStartElement("student");
                        output.WriteElementString("student_id", student_id);
                        output.WriteElementString("points", points);
                        output.WriteElementString("total_points", total_points);
                        output.WriteElementString("parents_informed", comms);
                        output.WriteElementString("action_date", action_Date);
                        output.WriteElementString("action_taken", action_Taken);
                        output.WriteEndElement();
                    }

                    output.WriteEndElement();
                    output.WriteEndElement();
                }

                // Closes the Achievement root and ends the document.
                output.WriteEndElement();
                output.WriteEndDocument();
                output.Flush();
                output.Close();
            }

            // Encode to UTF-8 and move the data from the memory to the xmldoc
            doc.InnerXml = Encoding.UTF8.GetString(ms.ToArray());

            return doc;
        }

        /// <summary>
        /// Builds an entity with only its ID set and asks the incident browse to delete it.
        /// Delete's bool result is returned unchanged.
        /// </summary>
        public static bool deleteBehaviourRecord(int id)
        {
            IIDEntity behaviourIIDEntity = new BehaviourIncidentSummary();
            behaviourIIDEntity.ID = id;
            BehaviourIncidentBrowse browse = new BehaviourIncidentBrowse();

            return browse.Delete(behaviourIIDEntity);
        }

        /// <summary>
        /// Deletes through the achievement browse, passing an ID-only entity constructed as an
        /// incident summary.
        /// </summary>
        public static bool deleteAchievementRecord(int id)
        {
            IIDEntity behaviourIIDEntity = new BehaviourIncidentSummary();
            behaviourIIDEntity.ID = id;
            AchievementBrowse browse = new AchievementBrowse();

            return browse.Delete(behaviourIIDEntity);
        }

        /// <summary>
        /// Reads /behaviour/&lt;identity&gt; and returns -1 when the element is missing or its text
        /// is empty. -1 is therefore the "unset" sentinel, and callers cannot request a real ID of
        /// -1. Non-numeric text or surrounding whitespace makes int.Parse throw. Example:
        /// &lt;class_id&gt;7&lt;/class_id&gt; gives 7, and &lt;class_id/&gt; gives -1.
        /// </summary>
        private static int getOptionalIntValueFromDocument(XmlDocument doc, string identity)
        {
            // The null-conditional and ?? fold a missing node into the same empty string as an
            // empty one.
            var temp = doc.SelectSingleNode("/behaviour/" + identity)?.InnerText ?? "";
            if (temp == "")
            {
                return -1;
            }
            return int.Parse(temp);
        }

        /// <summary>
        /// Parses an achievement request and passes it to persistPositiveBehaviour. Returns null on
        /// success or the shared Errors list on failure. Parse failures in required fields throw to
        /// the caller and never reach Errors.
        /// </summary>
        public static List<string> saveAchievementRecord(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // The payload is HTML-decoded before parsing, so an escaped body such as
            // &lt;behaviour&gt; parses as a real element. Entity-escaped text inside values is
            // decoded in the same pass.
            doc.LoadXml(WebUtility.HtmlDecode(xml));

            // The date element must exist, because its InnerText is read below, but its text may
            // be empty.
            XmlNode eventDate = doc.SelectSingleNode("/behaviour/date");
            XmlNodeList students = doc.SelectNodes("/behaviour/students/student");
            // employee_id, type and comment are required. A missing element throws
            // NullReferenceException, and non-numeric text throws FormatException.
            int StaffID = int.Parse(doc.SelectSingleNode("/behaviour/employee_id").InnerText);
            int nType = int.Parse(doc.SelectSingleNode("/behaviour/type").InnerText);
            string comment = doc.SelectSingleNode("/behaviour/comment").InnerText;
            int activityType = getOptionalIntValueFromDocument(doc, "activity_type");
            int eventInstanceId = getOptionalIntValueFromDocument(doc, "event_instance_id");
            int classId = getOptionalIntValueFromDocument(doc, "class_id");

            // An empty date falls back to the server's current local time. Otherwise
            // DateTime.Parse reads the text using the current culture.
            DateTime behaviourDate = DateTime.Now;

            if (eventDate.InnerText != "")
            {
                behaviourDate = DateTime.Parse(eventDate.InnerText);
            }

            // A true result means validated and saved.
            if (persistPositiveBehaviour(students, StaffID, nType, behaviourDate, comment, activityType, eventInstanceId, classId))
            {
                return null;
            }
            else
            {
                return Errors;
            }
        }

        /*
         * <behaviour>
         *  <employee_id></employee_id>
         *  <type></type>
         *  <status></status>
         *  <location></location>
         *  <date></date>
         *  <comment></comment>
         *  <students>
         *      <student>
         *          <student_id></student_id>
         *          <points></points>
         *          <role></role>
         *          <outcome></outcome>
         *          <outcome_date></outcome_date>
         *      </student>
         *  </students>
         * </behaviour>
         * 
         * */

        public static List<string> saveBehaviourRecord(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // Same decoding step as the achievement save, so escaped and unescaped payloads both
            // parse.
            doc.LoadXml(WebUtility.HtmlDecode(xml));

            XmlNode eventDate = doc.SelectSingleNode("/behaviour/date");
            XmlNodeList students = doc.SelectNodes("/behaviour/students/student");
            // employee_id, type, status and comment are required. The commented layout above omits
            // the optional child elements read further down.
            int StaffID = int.Parse(doc.SelectSingleNode("/behaviour/employee_id").InnerText);
            int nType = int.Parse(doc.SelectSingleNode("/behaviour/type").InnerText);
            int status = int.Parse(doc.SelectSingleNode("/behaviour/status").InnerText);
            string comment = doc.SelectSingleNode("/behaviour/comment").InnerText;

            // Optional
            int location = getOptionalIntValueFromDocument(doc, "location");
            int activityType = getOptionalIntValueFromDocument(doc, "activity_type");
            int bullyingType = getOptionalIntValueFromDocument(doc, "bullying_type");
            int eventTime = getOptionalIntValueFromDocument(doc, "time");
            int eventInstanceId = getOptionalIntValueFromDocument(doc, "event_instance_id");
            int classId = getOptionalIntValueFromDocument(doc, "class_id");

            // Defaults
            DateTime behaviourDate  = DateTime.Now;

            // An empty date means now; non-empty text is parsed with the current culture.
            if (eventDate.InnerText != "")
            {
                behaviourDate = DateTime.Parse(eventDate.InnerText);
            }

            // Returns null when saved, or the Errors list with at least one message otherwise.
            if (persistNegativeBehaviour(students, StaffID, nType, status, behaviourDate, comment, location, activityType, eventTime, bullyingType, eventInstanceId, classId))
            {
                return null;
            }
            else
            {
                return Errors;
            }
        }

        /// <summary> 
        /// Inserts achievements into SIS database
        /// </summary> 
        private static bool persistPositiveBehaviour(XmlNodeList students, int StaffID, int nType, DateTime eventDate = new DateTime(), string comment = "", int activityType = -1, int eventInstanceId = -1, int classId = -1)
        {
            //// Populate Cache
            SYMETRO.Processes.CalendarCacheProcess.Populate();
            // Every cache is loaded on each call, before any lookup by ID below.
            SYMETRO.Processes.StudentCache.Populate();
            SYMETRO.Processes.CurrCache.Populate();
            SYMETRO.Processes.GroupCache.Populate();
            SYMETRO.Processes.LookupCache.Populate();
            SYMETRO.Processes.BehaviourCache.Populate();
            SYMETRO.Processes.SENCache.Populate();

            //// Clear Errors
            if (Errors != null)
            {
                // Clearing rather than replacing keeps one list instance. Any list returned from
                // an earlier failure is emptied here too.
                Errors.Clear();
            }
            else
            {
                Errors = new List<string>();
            }

            //// Create new item
            PositiveBehaviour pBehaviour = new PositiveBehaviour();

            // RecordedBy and each link's ActionedBy are built from the same staff ID.
            // OutcomeRecordDate is always the current time, while EventDate is the caller's value.
            Person recordedPerson = new Person(StaffID);
            pBehaviour.RecordedBy = recordedPerson;
            pBehaviour.OutcomeRecordDate = DateTime.Now;
            pBehaviour.BehaviourType = (PosBehaviourType)SYMETRO.Entities.StudentCache.PosBehaviourTypes.ItemByID(nType);
            pBehaviour.EventDate = eventDate;

            // Each optional value is applied only when it is not the -1 sentinel.
            if (activityType != -1)
            {
                pBehaviour.ActivityType = (EventSubject)SYMETRO.Entities.StudentCache.GetEventSubjects().ItemByID(activityType);
            }
            pBehaviour.Comments = comment;

            if (eventInstanceId != -1)
            {
                // Only the ID is filled in on the event instance and class group objects.
                var eventInstance = new EventInstance { ID = eventInstanceId };
                pBehaviour.EventInstance = eventInstance;
            }
            if (classId != -1)
            {
                pBehaviour.ClassGroup = new ClassGroup { ID = classId };
            }

            MaintainBehaviourDetails details = new MaintainBehaviourDetails();
            // The behaviour is loaded into the maintainer before the loop, which reads
            // details.Behaviour.CurrentStudentLink for the first student.
            details.LoadBehaviour(pBehaviour, true);

            // Collects the second and later students. The first student is carried by the
            // maintainer's current link instead.
            BehaviourStudentLinks studentLinks = new BehaviourStudentLinks();

            //// Loop though the student list inside the XML
            for (int i=0; i<students.Count; i++)
            {
                // student_id is required on every student element, and it is a person ID rather
                // than a student ID.
                PersonID studentPerson = new PersonID(Int32.Parse(students[i].SelectSingleNode("student_id").InnerText));

                // Student 0 is written into the maintainer's current link after that student is
                // loaded. Every other student gets a new link marked New. With three students, one
                // fills the current link and two go into studentLinks.
                if (i == 0)
                {
                    details.LoadBehaviourDetails(studentPerson);

                    // Each optional child is applied only when present with non-empty text.
                    // outcome and role are cache IDs, outcome_date is parsed as a date, and points
                    // as an integer.
                    if (students[i].SelectSingleNode("outcome") != null && students[i].SelectSingleNode("outcome").InnerText != "")
                    {
                        details.Behaviour.CurrentStudentLink.Outcome = (ExtendedDataLookup)(PosOutcome)SYMETRO.Entities.StudentCache.PosOutcomes.ItemByID(int.Parse(students[i].SelectSingleNode("outcome").InnerText));
                    }

                    if (students[i].SelectSingleNode("outcome_date") != null && students[i].SelectSingleNode("outcome_date").InnerText != "")
                    {
                        details.Behaviour.CurrentStudentLink.OutcomeDate = DateTime.Parse(students[i].SelectSingleNode("outcome_date").InnerText);
                    }

                    if (students[i].SelectSingleNode("points") != null && students[i].SelectSingleNode("points").InnerText != "")
                    {
                        details.Behaviour.CurrentStudentLink.EventPoints = int.Parse(students[i].SelectSingleNode("points").InnerText);
                    }

                    Person recordedByPerson = new Person(StaffID);
                    details.Behaviour.CurrentStudentLink.ActionedBy = recordedByPerson;

                    // The link's StudentSummary.ID is taken from the student behaviour just loaded
                    // for this person ID, converting the request's person ID to the student's ID.
                    details.Behaviour.CurrentStudentLink.StudentSummary.ID = details.StudentBehaviour.PersonSummary.ID;

                    if (students[i].SelectSingleNode("role") != null && students[i].SelectSingleNode("role").InnerText != "")
                    {
                        details.Behaviour.CurrentStudentLink.Role = (BehaviourIncidentRole)SYMETRO.Entities.BehaviourCache.BehaviourIncidentRoles.ItemByID(int.Parse(students[i].SelectSingleNode("role").InnerText));
                    }
                    
                    // An invalid link does not stop the loop. Its messages are collected and
                    // checked after the behaviour itself is validated.
                    if (details.Behaviour.CurrentStudentLink.Valid())
                    {

                    }
                    else
                    {
                        foreach (ValidationError error in details.Behaviour.CurrentStudentLink.ValidationErrors)
                        {
                            Errors.Add("Current student link validation error: " + error.Message);
                        }
                    }
                }
                else
                {
                    BehaviourStudentLink studentLink = new BehaviourStudentLink();
                    // Achievement links are initialised for achievements before use; the negative
                    // path makes no such call.
                    studentLink.InitializeAttributesForAchievements();

                    // Loading each later student replaces the maintainer's StudentBehaviour, so
                    // the ID copied below belongs to this student.
                    details.LoadBehaviourDetails(studentPerson);

                    if (students[i].SelectSingleNode("outcome") != null && students[i].SelectSingleNode("outcome").InnerText != "")
                    {
                        studentLink.Outcome = (ExtendedDataLookup)(PosOutcome)SYMETRO.Entities.StudentCache.PosOutcomes.ItemByID(int.Parse(students[i].SelectSingleNode("outcome").InnerText));
                    }

                    if (students[i].SelectSingleNode("outcome_date") != null && students[i].SelectSingleNode("outcome_date").InnerText != "")
                    {
                        studentLink.OutcomeDate = DateTime.Parse(students[i].SelectSingleNode("outcome_date").InnerText);
                    }

                    if (students[i].SelectSingleNode("points") != null && students[i].SelectSingleNode("points").InnerText != "")
                    {
                        studentLink.EventPoints = int.Parse(students[i].SelectSingleNode("points").InnerText);
                    }

                    // Later links are marked New; the first student's current link keeps whatever
                    // status the maintainer gave it.
                    studentLink.Status = StudentLinkStatus.New;

                    Person recordedByPerson = new Person(StaffID);
                    studentLink.ActionedBy = recordedByPerson;

                    studentLink.StudentSummary.ID = details.StudentBehaviour.PersonSummary.ID;
                    
                    if (students[i].SelectSingleNode("role") != null && students[i].SelectSingleNode("role").InnerText != "")
                    {
                        studentLink.Role = (BehaviourIncidentRole)SYMETRO.Entities.BehaviourCache.BehaviourIncidentRoles.ItemByID(int.Parse(students[i].SelectSingleNode("role").InnerText));
                    }

                    if (studentLink.Valid())
                    {

                    }
                    else
                    {
                        foreach (ValidationError error in studentLink.ValidationErrors)
                        {
                            Errors.Add("Student link validation error: " + error.Message);
                        }
                    }

                    // The link is added even when invalid; the Errors check later blocks the save.
                    studentLinks.Add(studentLink);
                }
            }

            // Later students are attached after the loop and before the record is added to the
            // maintainer.
            pBehaviour.AssignStudentInvolved(studentLinks);

            try
            {
                // The behaviour is added first and validated afterwards. Validation failures and
                // thrown exceptions both end in false with messages in Errors.
                details.AddPositiveBehaviour(pBehaviour);

                if (details.Behaviour.Valid())
                {
                }
                else
                {
                    foreach (ValidationError error in details.Behaviour.ValidationErrors)
                    {
                        Errors.Add("Invalid Achievement: " + error.Message);
                    }
                    // Behaviour-level errors return at once. Any link errors collected earlier are
                    // already in Errors alongside them.
                    return false;
                }

                // Student links that failed validation above stop the save too.
                if (Errors.Count > 0)
                {
                    return false;
                }

                // Reached only when the behaviour and every link passed validation.
                details.SaveBehaviouralDetails();
            }
            catch (Exception e)
            {
                // Any exception from adding, validating or saving becomes a message built from
                // ToString, which includes the stack trace, and a false result.
                Errors.Add("Error adding Achievement: " + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary> 
        /// Inserts behaviour records into SIS database 
        /// </summary> 
        private static bool persistNegativeBehaviour(
                XmlNodeList students, 
                int StaffID, 
                int nType, 
                int status, 
                DateTime eventDate = new DateTime(), 
                string comment = "",
                int eventLocation = -1,
                int activityType = -1,
                int eventTime = -1,
                int bullyingType = -1,
                int eventInstanceId = -1,
                int classId = -1)
        {
            // Populate Cache
            SYMETRO.Processes.CalendarCacheProcess.Populate();
            SYMETRO.Processes.StudentCache.Populate();
            SYMETRO.Processes.CurrCache.Populate();
            SYMETRO.Processes.GroupCache.Populate();
            SYMETRO.Processes.LookupCache.Populate();
            SYMETRO.Processes.BehaviourCache.Populate();
            // The same cache loads as the positive path, done before the lookups below.
            SYMETRO.Processes.SENCache.Populate();

            // Clear Errors
            if (Errors != null)
            {
                Errors.Clear();
            }
            else
            {
                Errors = new List<string>();
            }

            // Create new item
            NegativeBehaviour nBehaviour = new NegativeBehaviour();

            // The record date is always now; eventDate carries the incident's own date.
            nBehaviour.OutcomeRecordDate = DateTime.Now;

            Person recordedPerson = new Person(StaffID);
            nBehaviour.RecordedBy = recordedPerson;
            // status is a required event-status ID, and type below is required too. Location,
            // event instance, class, time, bullying type and activity are optional.
            nBehaviour.Status = (EventStatus)SYMETRO.Entities.StudentCache.EventStatuss.ItemByID(status);

            if (eventLocation != -1)
            {
                nBehaviour.LocationSubject = (EventLocation)SYMETRO.Entities.StudentCache.EventLocations.ItemByID(eventLocation);
            }
            nBehaviour.BehaviourType = (NegBehaviourType)SYMETRO.Entities.StudentCache.NegBehaviourTypes.ItemByID(nType);
            if (eventInstanceId != -1)
            {
                nBehaviour.EventInstance = new EventInstance { ID = eventInstanceId };
            }
            if (classId != -1)
            {
                nBehaviour.ClassGroup = new ClassGroup { ID = classId };
            }
            // This guard uses > -1, so any negative time ID leaves EventTime unset, not just -1.
            if (eventTime > -1)
            {
                nBehaviour.EventTime = (EventTime)SYMETRO.Entities.StudentCache.EventTimes.ItemByID(eventTime);
            }
            if (bullyingType != -1) {
                // Without a bullying type the mode is explicitly set to null rather than left at
                // whatever the new object holds.
                nBehaviour.BullyingMode = (BullyingMode)SYMETRO.Entities.BehaviourCache.BullyingModes.ItemByID(bullyingType);
            }
            else
            {
                nBehaviour.BullyingMode = null;
            };
            nBehaviour.EventDate = eventDate;
            if (activityType != -1)
            {
                // Activity is set through the attribute's Value from the behaviour cache. The
                // positive path uses the event-subject list instead.
                nBehaviour.ActivityTypeAttribute.Value = SYMETRO.Entities.BehaviourCache.GetBehaviourActivitys().ItemByID(activityType);
            }
            nBehaviour.Comments = comment;

            MaintainBehaviourDetails details = new MaintainBehaviourDetails();
            // Loaded with false, where the positive path passes true, before the loop reads the
            // current link.
            details.LoadBehaviour(nBehaviour, false);

            BehaviourStudentLinks studentLinks = new BehaviourStudentLinks();

            // Loop though the student list inside the XML
            for (int i = 0; i < students.Count; i++)
            {
                PersonID studentPerson = new PersonID(Int32.Parse(students[i].SelectSingleNode("student_id").InnerText));

                if (i == 0)
                {
                    // The first student fills the maintainer's current link, using the same field
                    // rules as the positive path.
                    details.LoadBehaviourDetails(studentPerson);

                    if (students[i].SelectSingleNode("outcome") != null && students[i].SelectSingleNode("outcome").InnerText != "")
                    {
                        details.Behaviour.CurrentStudentLink.Outcome = (ExtendedDataLookup)(NegOutcome)SYMETRO.Entities.StudentCache.NegOutcomes.ItemByID(int.Parse(students[i].SelectSingleNode("outcome").InnerText));
                    }

                    if (students[i].SelectSingleNode("outcome_date") != null && students[i].SelectSingleNode("outcome_date").InnerText != "")
                    {
                        details.Behaviour.CurrentStudentLink.OutcomeDate = DateTime.Parse(students[i].SelectSingleNode("outcome_date").InnerText);
                    }

                    if (students[i].SelectSingleNode("points") != null && students[i].SelectSingleNode("points").InnerText != "")
                    {
                        details.Behaviour.CurrentStudentLink.EventPoints = int.Parse(students[i].SelectSingleNode("points").InnerText);
                    }

                    if (students[i].SelectSingleNode("role") != null && students[i].SelectSingleNode("role").InnerText != "")
                    {
                        details.Behaviour.CurrentStudentLink.Role = (BehaviourIncidentRole)SYMETRO.Entities.BehaviourCache.BehaviourIncidentRoles.ItemByID(int.Parse(students[i].SelectSingleNode("role").InnerText));
                    }
                    
                    Person recordedByPerson = new Person(StaffID);
                    details.Behaviour.CurrentStudentLink.ActionedBy = recordedByPerson;

                    // Converts the request's person ID to the loaded student's ID on the link.
                    details.Behaviour.CurrentStudentLink.StudentSummary.ID = details.StudentBehaviour.PersonSummary.ID;

                    if (details.Behaviour.CurrentStudentLink.Valid())
                    {

                    }
                    else
                    {
                        foreach (ValidationError error in details.Behaviour.CurrentStudentLink.ValidationErrors)
                        {
                            Errors.Add("Curent student link validation error: " + error.Message);
                        }
                    }
                }
                else
                {
                    // Negative-path links skip the achievement initialisation call.
                    BehaviourStudentLink studentLink = new BehaviourStudentLink();

                    details.LoadBehaviourDetails(studentPerson);

                    if (students[i].SelectSingleNode("outcome") != null && students[i].SelectSingleNode("outcome").InnerText != "")
                    {
                        studentLink.Outcome = (ExtendedDataLookup)(NegOutcome)SYMETRO.Entities.StudentCache.NegOutcomes.ItemByID(int.Parse(students[i].SelectSingleNode("outcome").InnerText));
                    }

                    if (students[i].SelectSingleNode("outcome_date") != null && students[i].SelectSingleNode("outcome_date").InnerText != "")
                    {
                        studentLink.OutcomeDate = DateTime.Parse(students[i].SelectSingleNode("outcome_date").InnerText);
                    }

                    if (students[i].SelectSingleNode("points") != null && students[i].SelectSingleNode("points").InnerText != "")
                    {
                        studentLink.EventPoints = int.Parse(students[i].SelectSingleNode("points").InnerText);
                    }

                    if (students[i].SelectSingleNode("role") != null && students[i].SelectSingleNode("role").InnerText != "")
                    {
                        studentLink.Role = (BehaviourIncidentRole)SYMETRO.Entities.BehaviourCache.BehaviourIncidentRoles.ItemByID(int.Parse(students[i].SelectSingleNode("role").InnerText));
                    }

                    studentLink.Status = StudentLinkStatus.New;

                    Person recordedByPerson = new Person(StaffID);
                    studentLink.ActionedBy = recordedByPerson;

                    studentLink.StudentSummary.ID = details.StudentBehaviour.PersonSummary.ID;

                    if (studentLink.Valid())
                    {

                    }
                    else
                    {
                        foreach (ValidationError error in studentLink.ValidationErrors)
                        {
                            Errors.Add("Student link validation error: " + error.Message);
                        }
                    }

                    // Added regardless of validity; any collected errors prevent the save below.
                    studentLinks.Add(studentLink);
                }
            }

            // Later students are attached to the behaviour before it is added to the maintainer.
            nBehaviour.AssignStudentInvolved(studentLinks);

            try
            {
                details.AddNegativeBehaviour(nBehaviour);

                if (details.Behaviour.Valid())
                {

                }
                else
                {
                    foreach (ValidationError error in details.Behaviour.ValidationErrors)
                    {
                        Errors.Add("Invalid Behaviour: " + error.Message);
                    }
                    // Behaviour validation errors return false before the link-error check.
                    return false;
                }

                // Student links that failed validation above stop the save too.
                if (Errors.Count > 0)
                {
                    return false;
                }

                // Saves only after both validations leave Errors empty.
                details.SaveBehaviouralDetails();
            }
            catch (Exception e)
            {
                // Exceptions are reported with full detail and give a false result, which the
                // caller turns into a returned Errors list.
                Errors.Add("Error adding Behaviour: " + e.ToString());
                return false;
            }

            return true;
        }
    }
}
