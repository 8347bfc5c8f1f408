// Part of the stand-in for the SYMETRO host: the CLP (curriculum and lesson
// planning) lookups, subjects, cohorts, classes, programmes of study and teaching strategies.
// Entities read their data-row columns by name (see Entity); lists hold one entity per row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace SYMETRO.Entities
{
    public enum CLPStatusEnum { Unchanged, Archive, DELETE, Delete, Deleted, Dirty, Existing, INSERT, MarkedAsDeleted, MarkedAsNew, Modified, ModifiedSinceLastSave, NONE, New, NoChange, None, NotModifiedSinceLastSave, Pending, Persistent, Remove }
    public enum CLPLessonPlanLoadLevel { Loaded, Further, Full }

    /// <summary>A lookup with code and description (key stages, NC years, strategy types, learning styles...).</summary>
    public abstract class CodedEntity : Entity
    {
        internal CodedEntity() { }
        internal CodedEntity(DataRow r) : base(r) { }
        public string Code => Cd;
        public string Description => G<string>("description");
    }
    public abstract class CodedList<T> : EntityList<T> where T : Entity
    {
        internal CodedList() { }
        internal CodedList(DataTable t, Func<DataRow, T> make) { Fill(t, make); }
    }
    public abstract class Pair<T> { internal readonly T Existing; internal readonly T Imported; internal Pair(T i, T e) { Imported = i; Existing = e; } }

    public class CLPAcademicYear : Entity
    {
        internal CLPAcademicYear(DataRow r) : base(r) { }
        public EntityAttribute AcademicYearIDAttribute => I("academic_year_id");
        public DateTime StartDate => G<DateTime>("start_date");
        public DateTime EndDate => G<DateTime>("end_date");
    }
    public class CLPAcademicYears : EntityList<CLPAcademicYear>
    {
        internal CLPAcademicYears(DataTable t) { Fill(t, r => new CLPAcademicYear(r)); }
        /// <summary>The year holding today, else the latest.</summary>
        public CLPAcademicYear ItemCurrent() => L.FirstOrDefault(y => y.StartDate <= DateTime.Today && DateTime.Today <= y.EndDate) ?? L.OrderBy(y => y.StartDate).LastOrDefault();
    }
    public class CLPActive { internal CLPActive(string code) { Code = code; } public string Code { get; } }
    public class CLPLinearDates : IEnumerable
    {
        internal readonly List<DateTime> Dates;
        public IEnumerator GetEnumerator() => Dates.GetEnumerator();
        internal CLPLinearDates(IEnumerable<DateTime> d) { Dates = d.OrderBy(x => x).ToList(); }
        /// <summary>The dates inside the academic year (flag: also those before it, up to its end).</summary>
        public CLPLinearDates Intersection(CLPAcademicYear academicYear, bool flag) =>
            new CLPLinearDates(Dates.Where(d => academicYear == null || ((flag || d >= academicYear.StartDate) && d <= academicYear.EndDate)));
    }
    public class CLPKeyStage : CodedEntity
    {
        internal CLPKeyStage(DataRow r) : base(r) { }
        public IntegerAttribute KeyStageIDAttribute => I("key_stage_id");
    }
    public class CLPKeyStages : CodedList<CLPKeyStage>
    {
        internal CLPKeyStages(DataTable t) : base(t, r => new CLPKeyStage(r)) { }
        public CLPKeyStages(XmlElement root) : this(Xml.Table(root, "KeyStage")) { }
    }
    public class CLPKeyStagePair : Pair<CLPKeyStage> { public CLPKeyStagePair(CLPKeyStage imported, CLPKeyStage existing) : base(imported, existing) { } public CLPKeyStage ImportedKeyStage => Imported; }
    public class CLPNCYear : CodedEntity
    {
        internal CLPNCYear(DataRow r) : base(r) { }
        internal CLPNCYear(string code, string description) { P("code", code); P("description", description); P("active", true); }
        public bool Active => G<bool>("active");
        public CLPKeyStage KeyStage => CLPCache.KeyStages?.L.FirstOrDefault(k => k.KeyStageIDAttribute.Value == G<int>("key_stage_id"));
        public IntegerAttribute NCYearIDAttribute => I("nc_year_id");
        public static string[] GetIDSaveXMLColumnNames(string parentIdColumn) => new[] { parentIdColumn, "nc_year_id" };
    }
    public class CLPNCYears : CodedList<CLPNCYear>
    {
        internal CLPNCYears() { }
        internal CLPNCYears(DataTable t) : base(t, r => new CLPNCYear(r)) { }
        /// <summary>The cached NC years named by the nc_year_id of the related rows.</summary>
        internal CLPNCYears(DataRow parent, DataRelation rel)
        {
            foreach (var k in Xml.Kids(parent, rel))
                if (CLPCache.NCYears?.L.FirstOrDefault(y => Equals(Store.Text(y.NCYearIDAttribute.Value), Store.Text(k["nc_year_id"]))) is CLPNCYear y) L.Add(y);
        }
        public CLPNCYears(XmlElement root) : this(Xml.Table(root, "NCYear")) { }
        public void Add(CLPNCYear ncYear) { if (!L.Contains(ncYear)) L.Add(ncYear); }
        public int Count => L.Count;
        public object ItemByIndex(int index) => L[index];
        public bool ExistsCode(string code) => ByCode(code) != null;
        public bool Intersects(CLPNCYears other) => L.Any(y => other.ExistsCode(y.Code));
        public string GetNCYearIDsSaveXMLContent() => Xml.Rows(L, "nc_year_id");
    }
    public class CLPNCYearPair : Pair<CLPNCYear> { public CLPNCYearPair(CLPNCYear imported, CLPNCYear existing) : base(imported, existing) { } public CLPNCYear ImportedNCYear => Imported; }
    public class CLPTeachingStrategyType : CodedEntity
    {
        internal CLPTeachingStrategyType(DataRow r) : base(r) { }
        public IntegerAttribute TeachingStrategyTypeIDAttribute => I("teaching_strategy_type_id");
    }
    public class CLPTeachingStrategyTypes : CodedList<CLPTeachingStrategyType>
    {
        internal CLPTeachingStrategyTypes(DataTable t) : base(t, r => new CLPTeachingStrategyType(r)) { }
        public CLPTeachingStrategyTypes(XmlElement root) : this(Xml.Table(root, "TeachingStrategyType")) { }
    }
    public class CLPTeachingStrategyTypePair : Pair<CLPTeachingStrategyType> { public CLPTeachingStrategyTypePair(CLPTeachingStrategyType imported, CLPTeachingStrategyType existing) : base(imported, existing) { } public CLPTeachingStrategyType ImportedTeachingStrategyType => Imported; }
    public class CLPLearningStyle : CodedEntity
    {
        public const string ENTITY_NAME = "learning style";
        internal CLPLearningStyle(DataRow r) : base(r) { }
        public IntegerAttribute LearningStyleIDAttribute => I("learning_style_id");
        public void BuildLearningStyleSaveXML(DatabaseXMLParameter p) => p.Add(this);
        public static string[] GetSaveXMLColumnNames() => new[] { "learning_style_id", "code", "description" };
        public static string[] GetIDSaveXMLColumnNames(string parentIdColumn) => new[] { parentIdColumn, "learning_style_id" };
    }
    public class CLPLearningStyles : CodedList<CLPLearningStyle>
    {
        internal CLPLearningStyles(DataTable t) : base(t, r => new CLPLearningStyle(r)) { }
        public CLPLearningStyles(XmlElement root) : this(Xml.Table(root, "LearningStyle")) { }
    }
    public class CLPLearningStylePair : Pair<CLPLearningStyle> { public CLPLearningStylePair(CLPLearningStyle imported, CLPLearningStyle existing) : base(imported, existing) { } public CLPLearningStyle ImportedLearningStyle => Imported; }
    public class CLPDeliveryStatus : CodedEntity
    {
        public const string TEACH_FROM_HERE_CODE = "TFH";
        public const string NOT_TAUGHT_CODE = "NT";
        internal CLPDeliveryStatus(DataRow r) : base(r) { }
        public EntityAttribute DeliveryStatusIDAttribute => I("delivery_status_id");
    }
    public class CLPDeliveryStatuses : CodedList<CLPDeliveryStatus>
    {
        internal CLPDeliveryStatuses(DataTable t) : base(t, r => new CLPDeliveryStatus(r)) { }
        public object ItemByCode(string code) => ByCode(code);
    }
    public class CLPSchoolPlanStatus : CodedEntity { public const string DRAFT_CODE = "DRAFT"; internal CLPSchoolPlanStatus(DataRow r) : base(r) { } }
    public class CLPSchoolPlanStatuses : CodedList<CLPSchoolPlanStatus>
    {
        internal CLPSchoolPlanStatuses(DataTable t) : base(t, r => new CLPSchoolPlanStatus(r)) { }
        public object ItemByCode(string code) => ByCode(code);
    }
    public class CLPEmployeeSummary : Entity
    {
        public CLPEmployeeSummary() { }
        internal CLPEmployeeSummary(DataRow r) : base(r) { }
        public EntityAttribute PersonIDAttribute => I("person_id");
        public string Surname { get => G<string>("surname"); set => P("surname", value); }
        public string Initials => G<string>("initials");
        public void Assign(CLPEmployeeSummary other) => Copy(other);
    }
    public class CLPEmployeeSummarys : EntityList<CLPEmployeeSummary>
    {
        public CLPEmployeeSummarys(DataTable table) { Fill(table, r => new CLPEmployeeSummary(r)); }
        internal CLPEmployeeSummary Find(object id) => L.FirstOrDefault(e => Store.Text(e.Val("person_id")) == Store.Text(id));
    }

    // ---------- subjects / cohorts / classes ----------
    public class CLPSubjectSummary : CodedEntity, IIDEntity
    {
        internal CLPSubjectSummary(DataRow r, DataRelation ncYears) : base(r) { NCYears = new CLPNCYears(r, ncYears ?? Rel(r)); }
        internal CLPSubjectSummary(string code, string title) { P("code", code); P("title", title); NCYears = new CLPNCYears(); }
        internal static DataRelation Rel(DataRow r) => r?.Table.ChildRelations.Cast<DataRelation>().FirstOrDefault(x => x.ChildTable.Columns.Contains("nc_year_id"));
        public int ID => G<int>("subject_code_id");
        public string Title => G<string>("title");
        public bool Active => G<bool>("active");
        public bool Default => G<bool>("default");
        public CLPNCYears NCYears { get; internal set; }
        public int SubjectCodeID => ID;
        public IntegerAttribute SubjectCodeIDAttribute => I("subject_code_id");
        // Read by 006 (Subjects.cs).
        public EntityAttribute CodeAttribute => S("code");
        public EntityAttribute TitleAttribute => S("title");
        public EntityAttribute ActiveAttribute => B("active");
        public void BuildSubjectSaveXML(DatabaseXMLParameter p) => p.Add(this);
        public static string[] GetSaveXMLColumnNames() => new[] { "subject_code_id", "code", "title", "active", "default" };
    }
    public class CLPSubjectSummarys : CodedList<CLPSubjectSummary>
    {
        internal CLPSubjectSummarys(DataTable table, DataRelation ncYears) { Fill(table, r => new CLPSubjectSummary(r, ncYears)); }
        public CLPSubjectSummarys() { }   // 006 (Subjects.cs) makes an empty list
        public CLPSubjectSummarys(DataTable table) : this(table, null) { }
        public CLPSubjectSummarys(XmlElement root) : this(Xml.Table(root, "Subject")) { }
        public void Remove(CLPSubjectSummary item) => L.RemoveAll(s => s == item || s.ID == item.ID);
        /// <summary>Puts the saved subject's summary in place of the one with its ID, or adds it.</summary>
        public void Update(CLPSubject item)
        {
            var s = new CLPSubjectSummary(item.Row, null) { NCYears = item.NCYears };
            s.Copy(item);
            Put(s, item.ID, x => x.ID);
        }
        internal CLPSubjectSummary ByID(int id) => L.FirstOrDefault(s => s.ID == id);
    }
    public class CLPSubjectPair : Pair<CLPSubjectSummary> { public CLPSubjectPair(CLPSubjectSummary imported, CLPSubjectSummary existing) : base(imported, existing) { } public CLPSubjectSummary ImportedSubject => Imported; }
    public class CLPSubject : Entity, IIDEntity
    {
        public const string ENTITY_NAME = "subject";
        public CLPSubject() { Init(null); }
        /// <summary>From a data set: table 0 the subject, table 1 (if any) its nc_year_id rows.</summary>
        public CLPSubject(DataSet ds) : base(ds) { Init(ds.Tables.Count > 1 ? ds.Tables[1] : null); }
        void Init(DataTable years)
        {
            Needed = new[] { "code", "title" };
            S("code").Max = 10; S("title").Max = 50;
            NCYears = new CLPNCYears();
            if (years != null) foreach (DataRow r in years.Rows) if (CLPCache.NCYears.L.FirstOrDefault(y => Store.Text(y.NCYearIDAttribute.Value) == Store.Text(r["nc_year_id"])) is CLPNCYear y) NCYears.Add(y);
            Coordinator = CLPCache.Employees?.Find(Val("coordinator_id")) ?? new CLPEmployeeSummary();
            if (Row == null) SubjectCodeIDAttribute.IsNull = true;
        }
        public int ID => G<int>("subject_code_id");
        public bool Active { get => G<bool>("active"); set => P("active", value); }
        public bool Core { get => G<bool>("core"); set => P("core", value); }
        public bool Default { get => G<bool>("default"); set => P("default", value); }
        public Color BackgroundColour { get => ColorTranslator.FromWin32(G<int>("background_colour")); set => P("background_colour", ColorTranslator.ToWin32(value)); }
        public Color ForegroundColour { get => ColorTranslator.FromWin32(G<int>("foreground_colour")); set => P("foreground_colour", ColorTranslator.ToWin32(value)); }
        public CLPNCYears NCYears { get; private set; }
        public CLPEmployeeSummary Coordinator { get; private set; }
        public IntegerAttribute SubjectCodeIDAttribute => I("subject_code_id");
        public EntityAttribute CodeAttribute => S("code");
        public EntityAttribute TitleAttribute => S("title");
        public EntityAttribute CoreAttribute => B("core");
        public EntityAttribute ActiveAttribute => B("active");
        public EntityAttribute DefaultAttribute => B("default");
        public EntityAttribute GeneralSubjectsAttribute => I("dfes_subject_code_id");
        public EntityAttribute SameSexTeachderAttribute => B("same_sex_teacher");
    }
    public class CLPPlanningCohortSummary : Entity, IIDEntity
    {
        internal CLPPlanningCohortSummary(DataRow r, DataRelation ncYears) : base(r) { NCYears = new CLPNCYears(r, ncYears ?? CLPSubjectSummary.Rel(r)); }
        internal CLPPlanningCohortSummary(string name) { P("name", name); NCYears = new CLPNCYears(); }
        public int ID => G<int>("planning_cohort_id");
        public string Name => G<string>("name");
        public int PlanningCohortID => ID;
        public bool Active => G<bool>("active");
        public bool Default => G<bool>("default");
        public CLPNCYears NCYears { get; private set; }
        public EntityAttribute PlanningCohortIDAttribute => I("planning_cohort_id");
    }
    public class CLPPlanningCohortSummarys : EntityList<CLPPlanningCohortSummary>
    {
        public CLPPlanningCohortSummarys(DataTable table, DataRelation ncYears) { Fill(table, r => new CLPPlanningCohortSummary(r, ncYears)); }
        public void Remove(CLPPlanningCohortSummary item) => L.RemoveAll(s => s == item || s.ID == item.ID);
        public void Update(CLPPlanningCohort item)
        {
            var s = new CLPPlanningCohortSummary(item.Row, null);
            s.Copy(item); s.NCYears.L.Clear(); s.NCYears.L.AddRange(item.NCYears.L);
            Put(s, item.ID, x => x.ID);
        }
    }
    public class CLPPlanningCohort : Entity, IIDEntity
    {
        public const string ENTITY_NAME = "planning cohort";
        public CLPPlanningCohort() { Init(null); }
        public CLPPlanningCohort(DataSet ds) : base(ds) { Init(ds.Tables.Count > 1 ? ds.Tables[1] : null); }
        void Init(DataTable years)
        {
            Needed = new[] { "name" };
            NCYears = new CLPNCYears();
            if (years != null) foreach (DataRow r in years.Rows) if (CLPCache.NCYears.L.FirstOrDefault(y => Store.Text(y.NCYearIDAttribute.Value) == Store.Text(r["nc_year_id"])) is CLPNCYear y) NCYears.Add(y);
            Owner = CLPCache.Employees?.Find(Val("owner_id")) ?? new CLPEmployeeSummary();
            if (Row == null) PlanningCohortIDAttribute.IsNull = true;
        }
        public int ID => G<int>("planning_cohort_id");
        public bool Active { get => G<bool>("active"); set => P("active", value); }
        public bool Default { get => G<bool>("default"); set => P("default", value); }
        public CLPNCYears NCYears { get; private set; }
        public CLPEmployeeSummary Owner { get; private set; }
        public IntegerAttribute PlanningCohortIDAttribute => I("planning_cohort_id");
        public EntityAttribute NameAttribute => S("name");
        public EntityAttribute ActiveAttribute => B("active");
        public EntityAttribute DefaultAttribute => B("default");
    }
    public class CLPClassSummary : Entity
    {
        public const int VIRTUAL_POPULATE_MODE = 2;
        public CLPClassSummary() { NCYears = new CLPNCYears(); }
        public CLPClassSummary(DataRow row, DataRelation ncYears, DataRelation supervisors, CLPEmployeeSummarys employees) : base(row)
        {
            NCYears = new CLPNCYears(row, ncYears);
            Supervisors = Xml.Kids(row, supervisors).Select(k => employees?.Find(k["person_id"])).Where(e => e != null).ToList();
        }
        internal List<CLPEmployeeSummary> Supervisors = new List<CLPEmployeeSummary>();
        public int ClassID => G<int>("class_id");
        public EntityAttribute ClassIDAttribute => I("class_id");
        public IntegerAttribute PopulateModeAttribute => I("populate_mode");
        public StringAttribute ShortNameAttribute => S("short_name");
        public StringAttribute DescriptionAttribute => S("description");
        public bool IsPastoralClass => G<string>("class_type") == "P";
        public bool IsAcademicClass => G<string>("class_type") == "A";
        public CLPNCYears NCYears { get; }
        public EntityAttribute SubjectAttribute => I("subject_code_id");
        public CLPSubjectSummary Subject => CLPCache.Subjects?.ByID(G<int>("subject_code_id"));
    }
    public class CLPClassSummarys : EntityList<CLPClassSummary>
    {
        public CLPClassSummarys() { }
        public CLPClassSummarys(DataTable table) { Fill(table, r => new CLPClassSummary(r, null, null, null)); }
        public void Add(CLPClassSummary item) => L.Add(item);
    }
    public class CLPClass : CLPClassSummary
    {
        internal DataRow[] Students = new DataRow[0];
        public CLPClass() { }
        public CLPClass(DataRow row, DataTable students, DataRelation ncYears, DataRelation supervisors, CLPEmployeeSummarys employees)
            : base(row, ncYears, supervisors, employees) { if (students != null) Students = students.Select(); }
    }
    public class CLPCohortPlanSummarys : EntityList<CLPSchoolPlanSummary> { public CLPCohortPlanSummarys(DataTable table) { Fill(table, r => new CLPSchoolPlanSummary(r)); } }
    public class CLPSubjectPlanSummarys : EntityList<CLPSchoolPlanSummary> { public CLPSubjectPlanSummarys(DataTable table) { Fill(table, r => new CLPSchoolPlanSummary(r)); } }
    public class CLPSchoolPlanSummary : Entity { internal CLPSchoolPlanSummary(DataRow r) : base(r) { } public EntityAttribute SchoolPlanIDAttribute => I("school_plan_id"); }
    public class CLPSchoolPlanSummarys : EntityList<CLPSchoolPlanSummary> { public CLPSchoolPlanSummarys(DataTable table) { Fill(table, r => new CLPSchoolPlanSummary(r)); } }
    public class CLPLessonPlanDeliverySummary : Entity { internal CLPLessonPlanDeliverySummary(DataRow r) : base(r) { } public int AppliedLessonPlanID => G<int>("applied_lesson_plan_id"); }
    public class CLPLessonPlanDeliverySummarys : EntityList<CLPLessonPlanDeliverySummary> { public CLPLessonPlanDeliverySummarys(DataTable table) { Fill(table, r => new CLPLessonPlanDeliverySummary(r)); } }
    public class CLPStudyTopicSummary : Entity
    {
        internal CLPNCYears NCYears; internal DataRow[] SubjectTimes;
        internal CLPStudyTopicSummary(DataRow r, DataRelation times, DataRelation ncYears) : base(r) { SubjectTimes = Xml.Kids(r, times); NCYears = new CLPNCYears(r, ncYears); }
        public int StudyTopicID => G<int>("study_topic_id");
    }
    public class CLPStudyTopicSummarys : EntityList<CLPStudyTopicSummary>
    { public CLPStudyTopicSummarys(DataTable table, DataRelation subjectTimes, DataRelation ncYears) { Fill(table, r => new CLPStudyTopicSummary(r, subjectTimes, ncYears)); } }
}
