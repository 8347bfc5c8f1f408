// Part of the stand-in for the SYMETRO host: behaviour incidents and achievements,
// their browse, detail and maintain processes, over the store's behaviours and achievements tables
// (Host006Data.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SYMETRO.Entities
{
    public class Person { public Person(int personId) { ID = personId; } public int ID { get; } }
    public class PersonID { public PersonID(int id) { ID = id; } public int ID { get; } }
    /// <summary>A person as a summary; the stand-in's students and employees use their person ID as their ID.</summary>
    public class PersonSummary { internal PersonSummary(int id) { ID = id; } public int ID { get; } public int PersonID => ID; }
    public class StudentSummary { public int ID { get; set; } public int PersonID => ID; }
    public class EventInstance { public int ID { get; set; } }
    /// <summary>A class (groups row); no ID (0) reads as an empty description.</summary>
    public class ClassGroup { public int ID { get; set; } public string Description => Data.Row("groups", "id", ID).S("description"); }

    public class BehaviourIncidentSummary : IIDEntity
    {
        public BehaviourIncidentSummary() { }
        internal BehaviourIncidentSummary(XmlElement r)
        {
            ID = r.I("id"); EventDate = r.D("event_date"); Comments = r.S("comments");
            AcademicYear = Data.YearOf(EventDate).S("name");
            Type = LookupList.Find<NegBehaviourType>("neg_behaviour_types", r.I("type_id"))?.Description ?? "";
            Location = LookupList.Find<EventLocation>("event_locations", r.I("location_id"))?.Description ?? "";
            Status = LookupList.Find<EventStatus>("event_statuses", r.I("status_id"))?.Description ?? "";
        }
        public int ID { get; set; }
        public string AcademicYear { get; }
        public string Type { get; }
        public string Location { get; }
        public DateTime EventDate { get; }
        public string Comments { get; }
        public string Status { get; }
    }

    public class AchievementSummary : IIDEntity
    {
        public AchievementSummary() { }
        internal AchievementSummary(XmlElement r)
        {
            ID = r.I("id"); EventDate = r.D("event_date"); Description = r.S("comments");
            Type = LookupList.Find<PosBehaviourType>("pos_behaviour_types", r.I("type_id"))?.Description ?? "";
        }
        public int ID { get; set; }
        public string Type { get; }
        public DateTime EventDate { get; }
        public string Description { get; }
    }

    public enum StudentLinkStatus { New, Unchanged }

    public class BehaviourStaffLink
    {
        internal BehaviourStaffLink(int employee) { PersonSummary = new PersonSummary(employee); }
        public PersonSummary PersonSummary { get; }
    }

    /// <summary>A student's part in an incident (behaviour_students / achievement_students row).</summary>
    public class BehaviourStudentLink
    {
        internal bool Positive;
        public BehaviourStudentLink() { }
        public StudentSummary StudentSummary { get; } = new StudentSummary();
        public int EventPoints { get; set; }
        public DateTime OutcomeDate { get; set; }
        public Holder<BehaviourIncidentRole> RoleAttribute { get; } = new Holder<BehaviourIncidentRole>();
        public BehaviourIncidentRole Role { get => RoleAttribute.Value; set => RoleAttribute.Value = value; }
        /// <summary>When the parents were informed; null when they were not.</summary>
        public object Communication { get; internal set; }
        public ExtendedDataLookup Outcome { get; set; }
        public Person ActionedBy { get; set; }
        public StudentLinkStatus Status { get; set; }
        public ValidationErrors ValidationErrors { get; } = new ValidationErrors();
        /// <summary>Makes the link an achievement's (its outcome must then be an achievement outcome).</summary>
        public void InitializeAttributesForAchievements() => Positive = true;

        public bool Valid()
        {
            ValidationErrors.Clear();
            if (Data.Row("students", "id", StudentSummary.ID) == null)
                ValidationErrors.Add(new ValidationError("Student " + StudentSummary.ID + " is not known", "StudentSummary"));
            if (EventPoints < 0) ValidationErrors.Add(new ValidationError("Points must not be negative", "EventPoints"));
            if (Outcome != null && Outcome is PosOutcome != Positive)
                ValidationErrors.Add(new ValidationError("Outcome is not " + (Positive ? "an achievement" : "a behaviour") + " outcome", "Outcome"));
            return ValidationErrors.Count == 0;
        }

        internal void Save(string table, int incident) => Data.Add(table, "incident_id", incident, "student_id", StudentSummary.ID,
            "points", EventPoints, "role_id", Role?.ID, "outcome_id", Outcome?.ID, "outcome_date", OutcomeDate,
            "actioned_by", ActionedBy?.ID, "parents_informed", Communication);

        internal static BehaviourStudentLink Load(XmlElement r, bool positive)
        {
            var l = new BehaviourStudentLink { Positive = positive, EventPoints = r.I("points"), OutcomeDate = r.D("outcome_date"), Status = StudentLinkStatus.Unchanged };
            l.StudentSummary.ID = r.I("student_id");
            l.Role = LookupList.Find<BehaviourIncidentRole>("behaviour_roles", r.I("role_id"));
            l.Outcome = positive ? (ExtendedDataLookup)LookupList.Find<PosOutcome>("pos_outcomes", r.I("outcome_id"))
                                 : LookupList.Find<NegOutcome>("neg_outcomes", r.I("outcome_id"));
            l.Communication = r.S("parents_informed") == "" ? null : r.S("parents_informed");
            if (r.S("actioned_by") != "") l.ActionedBy = new Person(r.I("actioned_by"));
            return l;
        }
    }

    public class BehaviourStudentLinks : IEnumerable
    {
        internal readonly List<BehaviourStudentLink> L = new List<BehaviourStudentLink>();
        public BehaviourStudentLinks() { }
        public void Add(BehaviourStudentLink link) => L.Add(link);
        public IEnumerator GetEnumerator() => L.GetEnumerator();
    }

    /// <summary>What behaviour incidents and achievements share; a row of behaviours or achievements.</summary>
    public abstract class BehaviourIncident
    {
        internal abstract bool Positive { get; }
        internal string Prefix => Positive ? "achievement" : "behaviour";
        public DateTime OutcomeRecordDate { get; set; }
        public Person RecordedBy { get; set; }
        public DateTime EventDate { get; set; }
        public string Comments { get; set; }
        public EventInstance EventInstance { get; set; }
        public ClassGroup ClassGroup { get; set; } = new ClassGroup();
        /// <summary>The subject of the incident's lesson, else of its activity.</summary>
        public string Subject { get; internal set; } = "";
        public List<BehaviourStaffLink> StaffLinks { get; } = new List<BehaviourStaffLink>();
        public Holder<BehaviourStudentLinks> StudentLinks { get; } = new Holder<BehaviourStudentLinks> { Value = new BehaviourStudentLinks() };
        public void AssignStudentInvolved(BehaviourStudentLinks links) { foreach (BehaviourStudentLink l in links) StudentLinks.Value.Add(l); }

        internal abstract object[] Columns();
        internal abstract void Read(XmlElement r);
        internal virtual void Check(ValidationErrors errors) { }

        internal void Validate(ValidationErrors errors)
        {
            if (RecordedBy == null || Data.Row("employees", "id", RecordedBy.ID) == null)
                errors.Add(new ValidationError("Recorded by is not an employee", "RecordedBy"));
            if (EventDate == DateTime.MinValue) errors.Add(new ValidationError("Event date is required", "EventDate"));
            if (EventInstance != null && Data.Row("lessons", "EventInstanceID", EventInstance.ID) == null)
                errors.Add(new ValidationError("Lesson " + EventInstance.ID + " is not known", "EventInstance"));
            if (ClassGroup != null && ClassGroup.ID != 0 && Data.Row("groups", "id", ClassGroup.ID) == null)
                errors.Add(new ValidationError("Class " + ClassGroup.ID + " is not known", "ClassGroup"));
            Check(errors);
        }

        /// <summary>Adds the incident with its first student and the students assigned, and its recorder as staff.</summary>
        internal void Save(BehaviourStudentLink first)
        {
            int id = Data.NextID(Prefix + "s");
            string subject = EventInstance == null ? "" : Data.Row("lessons", "EventInstanceID", EventInstance.ID).S("Subject");
            Data.Add(Prefix + "s", new object[] { "id", id, "event_date", EventDate, "comments", Comments, "recorded_on", OutcomeRecordDate,
                "recorded_by", RecordedBy?.ID, "event_instance_id", EventInstance?.ID, "class_id", ClassGroup?.ID == 0 ? null : ClassGroup?.ID,
                "subject", subject }.Concat(Columns()).ToArray());
            foreach (var l in new[] { first }.Concat(StudentLinks.Value.L)) l.Save(Prefix + "_students", id);
            Data.Add(Prefix + "_staff", "incident_id", id, "employee_id", RecordedBy.ID);
            Data.Save();
        }

        internal static T Load<T>(int id) where T : BehaviourIncident, new()
        {
            var b = new T();
            var r = Data.Row(b.Prefix + "s", "id", id);
            if (r == null) return null;
            b.EventDate = r.D("event_date"); b.Comments = r.S("comments"); b.OutcomeRecordDate = r.D("recorded_on");
            b.RecordedBy = new Person(r.I("recorded_by")); b.ClassGroup = new ClassGroup { ID = r.I("class_id") };
            if (r.S("event_instance_id") != "") b.EventInstance = new EventInstance { ID = r.I("event_instance_id") };
            b.Read(r);
            b.Subject = r.S("subject") != "" ? r.S("subject") : b.Activity ?? "";
            foreach (var s in Data.Rows(b.Prefix + "_staff", "incident_id", id)) b.StaffLinks.Add(new BehaviourStaffLink(s.I("employee_id")));
            foreach (var s in Data.Rows(b.Prefix + "_students", "incident_id", id)) b.StudentLinks.Value.Add(BehaviourStudentLink.Load(s, b.Positive));
            return b;
        }
        internal abstract string Activity { get; }

        internal static bool Delete(bool positive, int id)
        {
            string p = positive ? "achievement" : "behaviour";
            var r = Data.Row(p + "s", "id", id);
            if (r == null) return false;
            foreach (var x in new[] { r }.Concat(Data.Rows(p + "_students", "incident_id", id)).Concat(Data.Rows(p + "_staff", "incident_id", id)))
                x.ParentNode.RemoveChild(x);
            Data.Save();
            return true;
        }
    }

    public class NegativeBehaviour : BehaviourIncident
    {
        public NegativeBehaviour() { }
        internal override bool Positive => false;
        public EventStatus Status { get; set; }
        public EventLocation LocationSubject { get; set; }
        public NegBehaviourType BehaviourType { get; set; }
        public EventTime EventTime { get; set; }
        public BullyingMode BullyingMode { get; set; }
        public Holder<object> ActivityTypeAttribute { get; } = new Holder<object>();
        internal override string Activity => (ActivityTypeAttribute.Value as LookupItem)?.Description;
        internal override object[] Columns() => new object[] { "type_id", BehaviourType?.ID, "status_id", Status?.ID, "location_id", LocationSubject?.ID,
            "time_id", EventTime?.ID, "bullying_mode_id", BullyingMode?.ID, "activity_id", (ActivityTypeAttribute.Value as LookupItem)?.ID };
        internal override void Read(XmlElement r)
        {
            BehaviourType = LookupList.Find<NegBehaviourType>("neg_behaviour_types", r.I("type_id"));
            Status = LookupList.Find<EventStatus>("event_statuses", r.I("status_id"));
            LocationSubject = LookupList.Find<EventLocation>("event_locations", r.I("location_id"));
            EventTime = LookupList.Find<EventTime>("event_times", r.I("time_id"));
            BullyingMode = LookupList.Find<BullyingMode>("bullying_modes", r.I("bullying_mode_id"));
            ActivityTypeAttribute.Value = LookupList.Find<BehaviourActivity>("behaviour_activities", r.I("activity_id"));
        }
        internal override void Check(ValidationErrors errors)
        {
            if (BehaviourType == null) errors.Add(new ValidationError("Behaviour type is required", "BehaviourType"));
            if (Status == null) errors.Add(new ValidationError("Status is required", "Status"));
        }
    }

    public class PositiveBehaviour : BehaviourIncident
    {
        public PositiveBehaviour() { }
        internal override bool Positive => true;
        public PosBehaviourType BehaviourType { get; set; }
        public EventSubject ActivityType { get; set; }
        internal override string Activity => ActivityType?.Description;
        internal override object[] Columns() => new object[] { "type_id", BehaviourType?.ID, "activity_id", ActivityType?.ID };
        internal override void Read(XmlElement r)
        {
            BehaviourType = LookupList.Find<PosBehaviourType>("pos_behaviour_types", r.I("type_id"));
            ActivityType = LookupList.Find<EventSubject>("event_subjects", r.I("activity_id"));
        }
        internal override void Check(ValidationErrors errors)
        {
            if (BehaviourType == null) errors.Add(new ValidationError("Achievement type is required", "BehaviourType"));
        }
    }

    /// <summary>A student's incidents of one kind.</summary>
    public class BehaviourCollection
    {
        readonly string prefix;
        internal BehaviourCollection(string prefix) { this.prefix = prefix; }
        /// <summary>The student's points over the incidents dated between the two dates.</summary>
        public int GetBehaviourPointsYearly(int personId, DateTime from, DateTime to) =>
            Data.Rows(prefix + "_students", "student_id", personId)
                .Where(s => Data.Row(prefix + "s", "id", s.I("incident_id")) is XmlElement i && Data.Between(i.D("event_date"), from, to))
                .Sum(s => s.I("points"));
    }

    public class StudentBehaviour
    {
        internal StudentBehaviour(int student) { PersonSummary = new PersonSummary(student); }
        public PersonSummary PersonSummary { get; }
        public BehaviourCollection NegativeBehaviours { get; } = new BehaviourCollection("behaviour");
        public BehaviourCollection PositiveBehaviours { get; } = new BehaviourCollection("achievement");
    }

    /// <summary>The incident being edited and the student link being edited with it.</summary>
    public class BehaviourBeingEdited
    {
        internal readonly BehaviourIncident Incident;
        internal BehaviourBeingEdited(BehaviourIncident incident) { Incident = incident; }
        public BehaviourStudentLink CurrentStudentLink { get; internal set; }
        public ValidationErrors ValidationErrors { get; } = new ValidationErrors();
        public bool Valid()
        {
            ValidationErrors.Clear();
            Incident.Validate(ValidationErrors);
            if (CurrentStudentLink == null) ValidationErrors.Add(new ValidationError("A student is required", "CurrentStudentLink"));
            foreach (var l in new[] { CurrentStudentLink }.Concat(Incident.StudentLinks.Value.L))
                if (l != null && !l.Valid()) ValidationErrors.Add(l.ValidationErrors);
            return ValidationErrors.Count == 0;
        }
    }
}

namespace SYMETRO.Processes
{
    using SYMETRO.Entities;

    /// <summary>The behaviour incidents dated in a range; the four ID filters are not applied (the callers pass 0, any).</summary>
    public class BehaviourIncidentBrowse
    {
        public BehaviourIncidentBrowse() { }
        public Holder<List<BehaviourIncidentSummary>> BehaviourIncidentSummarys { get; } = new Holder<List<BehaviourIncidentSummary>> { Value = new List<BehaviourIncidentSummary>() };
        public void Populate(int a, int b, int c, int d, DateTime start, DateTime end) => BehaviourIncidentSummarys.Value =
            Data.Rows("behaviours").Where(r => Data.Between(r.D("event_date"), start, end)).Select(r => new BehaviourIncidentSummary(r)).ToList();
        /// <summary>Deletes the incident with the entity's ID; false when there is none.</summary>
        public bool Delete(IIDEntity entity) => BehaviourIncident.Delete(false, entity.ID);
    }

    public class BehaviourIncidentDetail
    {
        public BehaviourIncidentDetail() { }
        public NegativeBehaviour NegativeBehaviour { get; private set; }
        public void Populate(IIDEntity entity) => NegativeBehaviour = BehaviourIncident.Load<NegativeBehaviour>(entity.ID);
    }

    /// <summary>The achievements dated in a range; the two ID filters are not applied (the callers pass 0, any).</summary>
    public class AchievementBrowse
    {
        public AchievementBrowse() { }
        public Holder<List<AchievementSummary>> AchievementSummarys { get; } = new Holder<List<AchievementSummary>> { Value = new List<AchievementSummary>() };
        public void Populate(int a, int b, DateTime start, DateTime end) => AchievementSummarys.Value =
            Data.Rows("achievements").Where(r => Data.Between(r.D("event_date"), start, end)).Select(r => new AchievementSummary(r)).ToList();
        public bool Delete(IIDEntity entity) => BehaviourIncident.Delete(true, entity.ID);
    }

    public class AchievementDetail
    {
        public AchievementDetail() { }
        public PositiveBehaviour PositiveBehaviour { get; private set; }
        public void Populate(IIDEntity entity) => PositiveBehaviour = BehaviourIncident.Load<PositiveBehaviour>(entity.ID);
    }

    /// <summary>
    /// Edits a student's behaviour: LoadBehaviour takes the incident, the first LoadBehaviourDetails
    /// after it makes the current student link for that student, Add… marks the incident to be
    /// added and SaveBehaviouralDetails writes it to the store.
    /// </summary>
    public class MaintainBehaviourDetails
    {
        BehaviourIncident added;
        public MaintainBehaviourDetails() { }
        public StudentBehaviour StudentBehaviour { get; private set; }
        public BehaviourBeingEdited Behaviour { get; private set; }

        public void LoadBehaviourDetails(PersonID student)
        {
            StudentBehaviour = new StudentBehaviour(student.ID);
            if (Behaviour != null && Behaviour.CurrentStudentLink == null)
            {
                Behaviour.CurrentStudentLink = new BehaviourStudentLink { Positive = Behaviour.Incident is PositiveBehaviour, Status = StudentLinkStatus.New };
                Behaviour.CurrentStudentLink.StudentSummary.ID = student.ID;
            }
        }
        // The flag says whether the incident is an achievement, as its type does.
        public void LoadBehaviour(PositiveBehaviour b, bool isPositive) => Behaviour = new BehaviourBeingEdited(b);
        public void LoadBehaviour(NegativeBehaviour b, bool isPositive) => Behaviour = new BehaviourBeingEdited(b);
        public void AddPositiveBehaviour(PositiveBehaviour b) => Add(b);
        public void AddNegativeBehaviour(NegativeBehaviour b) => Add(b);
        void Add(BehaviourIncident b) { if (Behaviour?.Incident != b) Behaviour = new BehaviourBeingEdited(b); added = b; }

        public void SaveBehaviouralDetails()
        {
            if (added == null) throw new InvalidOperationException("No behaviour was added");
            if (!Behaviour.Valid()) throw new InvalidOperationException("The behaviour is not valid");
            added.Save(Behaviour.CurrentStudentLink);
            added = null;
        }
    }
}
