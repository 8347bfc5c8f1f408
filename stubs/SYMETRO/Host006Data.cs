// Part of the stand-in for the SYMETRO host: the host's data tables that 006's
// readers, writers, caches and reports work on, and the lookups and value holders they hand out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace SYMETRO.Entities
{
    // Besides users and procedure answers (Store.cs), a store holds the host's data as tables,
    // children of <store>, one <row> per record, each column an attribute; dates are written
    // yyyy-MM-dd or yyyy-MM-ddTHH:mm:ss. Writes change the rows and save the file at once, so a
    // later login (another process too) sees them.
    //   <table name="rooms"><row ID="1" Code="R1" Name="Room 1"/></table>
    // Tables read as they are by the TP readers (each row becomes an element, each column a child):
    //   rooms, attendance_codes (Code ...), lessons (EventInstanceID, Start, ...), person_photos,
    //   emails, person_emails, telephones, person_telephones, school (Changed ...)
    // Attendance: lesson_attendances (StudentID, EventInstanceID, AttendanceMark),
    //   session_attendances (StudentID, Date, Session, AttendanceMark)
    // Lookups (id, code, description, external_code, active, category_code; types also points and
    //   bullying): neg_behaviour_types, pos_behaviour_types, bullying_modes, event_statuses,
    //   event_times, event_locations, behaviour_activities, neg_outcomes, pos_outcomes,
    //   behaviour_roles, event_subjects, absence_types, illness_categories, absence_pay_rates
    // People: students (id, forename, surname); employees (id, title, chosen_name, forename,
    //   middle_name, surname, legal_surname, employee_code, gender, date_of_birth, employee_id,
    //   payroll_number, teacher, teacher_number, teacher_category, teacher_status, start_date,
    //   end_date, la_start_date, role_text, marital_status, next_of_kin, religion, ethnicity,
    //   ethnicity_code); employee_addresses (employee_id, type, house_number, house_name,
    //   apartment, street, district, town, county, postcode, country, start_date, end_date);
    //   employee_dietary_needs (employee_id, description, active); employee_line_managers
    //   (employee_id, manager_id, start_date, end_date); employee_absences (id, employee_id,
    //   absence_type_id, illness_category_id, pay_rate_id, start_date, end_date, notes)
    // Fields: udf_fields (id, code, description, type); udf_values (person_id, field_id, value)
    // Groups: groups (id, code, description, type); group_staff (group_id, employee_id, role,
    //   start_date, end_date); academic_years (name, start_date, end_date)
    // Behaviour: behaviours (id, type_id, status_id, location_id, time_id, bullying_mode_id,
    //   activity_id, event_date, comments, recorded_on, recorded_by, event_instance_id, class_id,
    //   subject); achievements (the same less status, location, time and bullying; activity_id is
    //   an event subject); behaviour_students / achievement_students (incident_id, student_id,
    //   points, role_id, outcome_id, outcome_date, actioned_by, parents_informed);
    //   behaviour_staff / achievement_staff (incident_id, employee_id)
    // Report definitions imported by the report runner: <report name="...">definition</report>.
    internal static class Data
    {
        internal static Store Current => Cache.CurrentDatabase?.Store ?? throw new InvalidOperationException("Not logged in to SYMETRO");

        internal static XmlElement Table(string name, bool make = false)
        {
            var d = Current.Doc;
            var t = d.DocumentElement.SelectNodes("table").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("name") == name);
            if (t == null && make) { t = (XmlElement)d.DocumentElement.AppendChild(d.CreateElement("table")); t.SetAttribute("name", name); }
            return t;
        }
        internal static List<XmlElement> Rows(string table) => Table(table)?.SelectNodes("row").Cast<XmlElement>().ToList() ?? new List<XmlElement>();
        internal static List<XmlElement> Rows(string table, string column, int value) => Rows(table).Where(r => r.I(column) == value).ToList();
        internal static XmlElement Row(string table, string column, int value) => Rows(table).FirstOrDefault(r => r.I(column) == value);

        /// <summary>Appends a row of column/value pairs (null values left out).</summary>
        internal static XmlElement Add(string table, params object[] pairs)
        {
            var t = Table(table, true);
            var r = (XmlElement)t.AppendChild(t.OwnerDocument.CreateElement("row"));
            for (int i = 0; i < pairs.Length; i += 2) r.Set((string)pairs[i], pairs[i + 1]);
            return r;
        }
        internal static int NextID(string table, string column = "id") => Rows(table).Select(r => r.I(column)).DefaultIfEmpty(0).Max() + 1;
        internal static void Save() { var s = Current; s.Doc.Save(Path.Combine(Store.Folder, s.Database + ".xml")); }

        internal static string S(this XmlElement r, string c) => r?.GetAttribute(c) ?? "";
        internal static int I(this XmlElement r, string c) => int.TryParse(r.S(c), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
        internal static bool B(this XmlElement r, string c) => r.S(c) == "1" || r.S(c).Equals("true", StringComparison.OrdinalIgnoreCase);
        /// <summary>The date of a column; DateTime.MinValue when empty.</summary>
        internal static DateTime D(this XmlElement r, string c) => Date(r.S(c));
        internal static DateTime Date(string s) => DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
        internal static string Text(DateTime d) => d == DateTime.MinValue ? null : d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        internal static void Set(this XmlElement r, string c, object v)
        {
            string s = v is DateTime d ? Text(d) : v is bool b ? (b ? "true" : "false") : v == null ? null : Store.Text(v);
            if (s == null || s == "" && !r.HasAttribute(c)) r.RemoveAttribute(c); else r.SetAttribute(c, s);
        }
        internal static bool Between(DateTime d, DateTime start, DateTime end) => d >= start && d <= end;
        /// <summary>True when the date lies in the row's start_date..end_date (either may be empty).</summary>
        internal static bool InForce(XmlElement r, DateTime on) => r.D("start_date") <= on && (r.S("end_date") == "" || r.D("end_date") >= on);
        /// <summary>Matches a host wildcard pattern (* any, ? one character); null or empty matches all.</summary>
        internal static bool Like(string value, string pattern) => string.IsNullOrEmpty(pattern) ||
            Regex.IsMatch(value ?? "", "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);

        /// <summary>The TP readers' documents: one item element per row, one child per column.</summary>
        internal static string Doc(string root, string item, IEnumerable<XmlElement> rows, Func<XmlElement, IEnumerable<XmlAttribute>> more = null)
        {
            var d = new XmlDocument();
            var top = d.AppendChild(d.CreateElement(root));
            foreach (var r in rows)
            {
                var e = top.AppendChild(d.CreateElement(item));
                var cols = r.Attributes.Cast<XmlAttribute>().Concat(more?.Invoke(r) ?? Enumerable.Empty<XmlAttribute>());
                foreach (var a in cols.GroupBy(a => a.Name).Select(g => g.First()))
                    e.AppendChild(d.CreateElement(a.Name)).InnerText = a.Value;
            }
            return d.OuterXml;
        }

        /// <summary>The academic year (academic_years row) holding a date; null when none.</summary>
        internal static XmlElement YearOf(DateTime on) => Rows("academic_years").FirstOrDefault(r => Between(on, r.D("start_date"), r.D("end_date")));
    }

    /// <summary>A value held by an entity, read and written through Value.</summary>
    public class Holder<T>
    {
        public T Value { get; set; }
        public override string ToString() => Value == null ? "" : Value.ToString();
    }

    /// <summary>A code and its description (gender, teacher category, religion ...); reads as the description.</summary>
    public class CodeDescription
    {
        internal CodeDescription(string code, string description) { Code = code; Description = description; }
        /// <summary>Null when the text is empty.</summary>
        internal static CodeDescription Of(string description, string code = "") => description == "" && code == "" ? null : new CodeDescription(code, description);
        public string Code { get; }
        public string Description { get; }
        public override string ToString() => Description;
    }

    /// <summary>A row of a lookup table.</summary>
    public abstract class LookupItem
    {
        internal XmlElement R;
        public int ID => R.I("id");
        public string Code => R.S("code");
        public string Description => R.S("description");
        public string ExternalCode => R.S("external_code");
        public bool Active => R.S("active") == "" || R.B("active");
        public string CategoryCode => R.S("category_code");
        public override string ToString() => Description;
    }
    public class ExtendedDataLookup : LookupItem { }
    public class NegBehaviourType : LookupItem
    {
        public Holder<int> PointsAttribute => new Holder<int> { Value = R.I("points") };
        public Holder<bool> IsBullyingTypeAttribute => new Holder<bool> { Value = R.B("bullying") };
    }
    public class PosBehaviourType : LookupItem { public Holder<int> PointsAttribute => new Holder<int> { Value = R.I("points") }; }
    public class BullyingMode : LookupItem { }
    public class EventStatus : LookupItem { }
    public class EventTime : LookupItem { }
    public class EventLocation : LookupItem { }
    public class BehaviourActivity : LookupItem { }
    public class NegOutcome : ExtendedDataLookup { }
    public class PosOutcome : ExtendedDataLookup { }
    public class BehaviourIncidentRole : LookupItem { }
    public class EventSubject : LookupItem { }
    public class AbsenceType : LookupItem { }
    public class IllnessCategory : LookupItem { }
    public class AbsencePayRate : LookupItem { }

    /// <summary>The rows of one lookup table.</summary>
    public class LookupList : IEnumerable
    {
        internal readonly List<LookupItem> L = new List<LookupItem>();
        internal static LookupList Of<T>(string table) where T : LookupItem, new()
        {
            var l = new LookupList();
            if (Cache.CurrentDatabase != null) foreach (var r in Data.Rows(table)) l.L.Add(new T { R = r });
            return l;
        }
        internal static T Find<T>(string table, int id) where T : LookupItem, new() => (T)Of<T>(table).ItemByID(id);
        /// <summary>The item with the ID; null when none has it.</summary>
        public object ItemByID(int id) => L.FirstOrDefault(x => x.ID == id);
        public int Count => L.Count;
        public IEnumerator GetEnumerator() => L.GetEnumerator();
    }

    /// <summary>An academic year (academic_years row).</summary>
    public class AcademicYear
    {
        internal AcademicYear(XmlElement r) { R = r; }
        readonly XmlElement R;
        public string Name => R.S("name");
        public DateTime StartDate => R.D("start_date");
        public DateTime EndDate => R.D("end_date");
    }

    // The lookups that the caches hold after Populate (SYMETRO.Processes).
    public static class StudentCache
    {
        public static LookupList NegBehaviourTypes = new LookupList(), PosBehaviourTypes = new LookupList(), EventStatuss = new LookupList(),
            EventTimes = new LookupList(), EventLocations = new LookupList(), NegOutcomes = new LookupList(), PosOutcomes = new LookupList(),
            EventSubjects = new LookupList();
        public static LookupList GetEventSubjects() => LookupList.Of<EventSubject>("event_subjects");
        /// <summary>The year holding today, else the latest year of the store.</summary>
        public static AcademicYear CurrentAcademicYear =>
            new AcademicYear(Data.YearOf(DateTime.Today) ?? Data.Rows("academic_years").OrderBy(r => r.D("end_date")).LastOrDefault());
        internal static void Fill()
        {
            NegBehaviourTypes = LookupList.Of<NegBehaviourType>("neg_behaviour_types");
            PosBehaviourTypes = LookupList.Of<PosBehaviourType>("pos_behaviour_types");
            EventStatuss = LookupList.Of<EventStatus>("event_statuses");
            EventTimes = LookupList.Of<EventTime>("event_times");
            EventLocations = LookupList.Of<EventLocation>("event_locations");
            NegOutcomes = LookupList.Of<NegOutcome>("neg_outcomes");
            PosOutcomes = LookupList.Of<PosOutcome>("pos_outcomes");
            EventSubjects = GetEventSubjects();
        }
    }
    public static class BehaviourCache
    {
        public static LookupList BullyingModes = new LookupList(), BehaviourActivitys = new LookupList(), BehaviourIncidentRoles = new LookupList();
        public static LookupList GetBehaviourActivitys() => LookupList.Of<BehaviourActivity>("behaviour_activities");
        internal static void Fill()
        {
            BullyingModes = LookupList.Of<BullyingMode>("bullying_modes");
            BehaviourActivitys = GetBehaviourActivitys();
            BehaviourIncidentRoles = LookupList.Of<BehaviourIncidentRole>("behaviour_roles");
        }
    }
    public static class EmployeeCache
    {
        public static LookupList AbsenceTypes = new LookupList(), IllnessCategorys = new LookupList(), AbsencePayRates = new LookupList();
        internal static void Fill()
        {
            AbsenceTypes = LookupList.Of<AbsenceType>("absence_types");
            IllnessCategorys = LookupList.Of<IllnessCategory>("illness_categories");
            AbsencePayRates = LookupList.Of<AbsencePayRate>("absence_pay_rates");
        }
    }
}

namespace SYMETRO.Entities.DinnerMoney
{
    /// <summary>An employee's dietary need (employee_dietary_needs row).</summary>
    public class EmployeeDietaryNeed
    {
        internal EmployeeDietaryNeed(XmlElement r) { Active = r.S("active") == "" || r.B("active"); Description = r.S("description"); }
        public bool Active { get; }
        public string Description { get; }
    }
}

// Namespaces 006 names in using lines and takes nothing from; each holds one marker type.
namespace SYMETRO.Utility { internal static class Marker { } }
namespace ThirdPartyProcesses { internal static class Marker { } }

namespace SYMETRO.Processes
{
    using SYMETRO.Entities;

    // The caches: Populate checks the login and fills the lookups the matching cache holds.
    public static class LookupCache { public static void Populate() => SYMETRO.LookupCache.Populate(); }
    public static class StudentCache { public static void Populate() { SYMETRO.LookupCache.Populate(); SYMETRO.Entities.StudentCache.Fill(); } }
    public static class BehaviourCache { public static void Populate() { SYMETRO.LookupCache.Populate(); SYMETRO.Entities.BehaviourCache.Fill(); } }
    public static class EmployeeCache { public static void Populate() { SYMETRO.LookupCache.Populate(); SYMETRO.Entities.EmployeeCache.Fill(); } }
    public static class GroupCache { public static void Populate() { SYMETRO.LookupCache.Populate(); SYMETRO.Entities.GroupCache.Fill(); } }
    // Caches whose contents no caller reads: filling only checks the login.
    public static class PersonCache { public static void Populate() => SYMETRO.LookupCache.Populate(); }
    public static class SENCache { public static void Populate() => SYMETRO.LookupCache.Populate(); }
    public static class CalendarCacheProcess { public static void Populate() => SYMETRO.LookupCache.Populate(); }
    public static class CurrCache { public static void Populate() => SYMETRO.LookupCache.Populate(); }
}
