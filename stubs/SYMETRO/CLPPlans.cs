// Part of the stand-in for the SYMETRO host: school/subject/cohort plans, applied
// study topics, lesson plans, study topics, setup and rich-text templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace SYMETRO.Entities
{
    /// <summary>
    /// Builds the planning entities (school, subject and cohort plans, study topics, lesson plans,
    /// the setup and its rich-text templates) from DataSet tables read by fixed index, and hands
    /// them back as save-XML row strings. Child rows are attached to their parent by comparing the
    /// text form of ids, and subjects, cohorts, years, styles and objectives are looked up in
    /// CLPCache, giving null when the cache or the item is absent. Lesson plans load in steps, and
    /// PopulateFurther raises their load level. Study topics can also be written to an XmlDocument,
    /// with base64 binaries, and rebuilt from one through CLPStudyTopics and Read.
    /// </summary>
    public interface ICLPStudyTopic
    {
        object SuperAuthor { get; }
        Documents Documents { get; }
        CLPStudyTopicLearningObjectives LearningObjectives { get; }
    }

    /// <summary>A plain list of parts with status, display order and save XML.</summary>
    public abstract class CLPParts<T> : EntityList<T> where T : Entity
    {
        public void Add(T item) => L.Add(item);
        public void Remove(T item) => L.Remove(item);
        internal string Rows(params string[] cols) => Xml.Rows(L, cols);
    }
    public abstract class CLPPart : Entity
    {
        internal CLPPart() { }
        internal CLPPart(DataRow r) : base(r) { }
        public CLPStatusEnum Status { get => G<CLPStatusEnum>("status"); set => P("status", value); }
        public int DisplayOrder { get => Order; set => Order = value; }
        internal void Assign(Entity source) => Copy(source);
    }

    /// <summary>From a data set: 0 the plan, 1 subject planning cohorts, 2 classes, 3 class NC years (class_id, nc_year_id),
    /// 4 applied study topics, 5 assigned classes (each by subject_planning_cohort_id).</summary>
    public class CLPSchoolPlan : CLPPart, IIDEntity
    {
        public const string ENTITY_NAME = "school plan";
        public CLPSchoolPlan() { Needed = new[] { "name" }; }
        public CLPSchoolPlan(DataSet ds) : base(ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null)
        {
            Needed = new[] { "name" };
            DataTable t(int i) => ds.Tables.Count > i ? ds.Tables[i] : null;
            var years = t(3) == null ? null : ds.Relations.Add("class_nc_years", t(2).Columns["class_id"], t(3).Columns["class_id"], false);
            Classes.Fill(t(2), r => new CLPClassSummary(r, years, null, null));
            SubjectPlanningCohorts.Fill(t(1), r => new CLPSubjectPlanningCohort(r));
            foreach (var c in SubjectPlanningCohorts.L)
            {
                bool mine(DataRow r) => Store.Text(r["subject_planning_cohort_id"]) == Store.Text(c.SubjectPlanningCohortID);
                foreach (DataRow r in t(4)?.Select().Where(mine) ?? new DataRow[0]) c.AppliedStudyTopics.Add(new CLPAppliedStudyTopic(r));
                foreach (DataRow r in t(5)?.Select().Where(mine) ?? new DataRow[0]) c.AssignedClasses.Add(new CLPAssignedClass(r) { Class = Classes.L.FirstOrDefault(k => Store.Text(k.ClassID) == Store.Text(r["class_id"])) });
            }
        }
        public int ID => SchoolPlanID;
        public int SchoolPlanID => G<int>("school_plan_id");
        public string Name => G<string>("name");
        public string Description { get => G<string>("description"); set => P("description", value); }
        public CLPAcademicYear AcademicYear { get => CLPCache.AcademicYears?.L.FirstOrDefault(y => ((IntegerAttribute)y.AcademicYearIDAttribute).Value == G<int>("academic_year_id")); set => P("academic_year_id", ((IntegerAttribute)value?.AcademicYearIDAttribute)?.Value); }
        public new CLPSchoolPlanStatus Status { get => CLPCache.SchoolPlanStatuses?.L.FirstOrDefault(s => s.Code == G<string>("status_code")); set => P("status_code", value?.Code); }
        public CLPSubjectPlanningCohorts SubjectPlanningCohorts { get; } = new CLPSubjectPlanningCohorts();
        public CLPClassSummarys Classes { get; } = new CLPClassSummarys();
        public EntityAttribute SchoolPlanIDAttribute => I("school_plan_id");
        public EntityAttribute NameAttribute => S("name");
        public EntityAttribute DescriptionAttribute => S("description");
        public EntityAttribute AcademicYearAttribute => A("academic_year_id", typeof(int));
        public EntityAttribute StatusAttribute => S("status_code");
        internal override IEnumerable<Entity> Parts => SubjectPlanningCohorts.L;
    }
    public class CLPSubjectPlan : CLPSchoolPlan
    {
        public CLPSubjectPlan(DataSet ds) : base(ds) { }
        public CLPSubjectSummary Subject => CLPCache.Subjects?.ByID(G<int>("subject_code_id"));
    }
    public class CLPCohortPlan : CLPSchoolPlan
    {
        public CLPCohortPlan(DataSet ds) : base(ds) { }
        public CLPPlanningCohortSummary PlanningCohort => CLPCache.PlanningCohorts?.L.FirstOrDefault(c => c.ID == G<int>("planning_cohort_id"));
    }
    public class CLPSubjectPlanningCohorts : CLPParts<CLPSubjectPlanningCohort>
    {
        public IEnumerable Value => L;
        public int NextDisplayOrder => Next;
        public string GetSubjectPlanningCohortsSaveXMLContent() => Rows("subject_planning_cohort_id", "school_plan_id", "subject_code_id", "planning_cohort_id", "lesson_periods_per_week", "display_order", "status");
        public string GetAppliedStudyTopicsSaveXMLContent() => Xml.Rows(L.SelectMany(c => c.AppliedStudyTopics.L), "applied_study_topic_id", "subject_planning_cohort_id", "study_topic_id", "applied_lesson_periods", "start_date", "status");
        public string GetAssignedClassesSaveXMLContent() => Xml.Rows(L.SelectMany(c => c.AssignedClasses.L), "assigned_class_id", "subject_planning_cohort_id", "class_id", "status");
    }
    public class CLPSubjectPlanningCohort : CLPPart
    {
        public const int DEFAULT_LESSON_PERIODS_PER_WEEK = 2;
        internal CLPSubjectPlanningCohort(DataRow r) : base(r) { }
        public CLPSubjectPlanningCohort(int schoolPlanID) { P("school_plan_id", schoolPlanID); LessonPeriodsPerWeek = DEFAULT_LESSON_PERIODS_PER_WEEK; }
        public CLPSubjectPlanningCohort(CLPSubjectPlanningCohort source) { Assign(source); }
        public int SubjectPlanningCohortID => G<int>("subject_planning_cohort_id");
        public CLPPlanningCohortSummary PlanningCohort { get => CLPCache.PlanningCohorts?.L.FirstOrDefault(c => c.ID == G<int>("planning_cohort_id")); set => P("planning_cohort_id", value?.ID); }
        public CLPSubjectSummary Subject { get => CLPCache.Subjects?.ByID(G<int>("subject_code_id")); set => P("subject_code_id", value?.ID); }
        public int LessonPeriodsPerWeek { get => G<int>("lesson_periods_per_week"); set => P("lesson_periods_per_week", value); }
        public EntityAttribute LessonPeriodsPerWeekAttribute => I("lesson_periods_per_week");
        public CLPNCYears NCYears => PlanningCohort?.NCYears ?? new CLPNCYears();
        public CLPAppliedStudyTopics AppliedStudyTopics { get; private set; } = new CLPAppliedStudyTopics();
        public CLPAssignedClasses AssignedClasses { get; private set; } = new CLPAssignedClasses();
        public void Assign(CLPSubjectPlanningCohort source) { Copy(source); AppliedStudyTopics = source.AppliedStudyTopics; AssignedClasses = source.AssignedClasses; }
        /// <summary>Lesson periods are fixed once any applied topic has been taught.</summary>
        public void SetReadOnlyStates() => LessonPeriodsPerWeekAttribute.ReadOnly = AppliedStudyTopics.L.Any(t => t.AnyLessonsTaught);
        internal override IEnumerable<Entity> Parts => AppliedStudyTopics.L;
    }
    public class CLPAppliedStudyTopics : CLPParts<CLPAppliedStudyTopic> { }
    public class CLPAssignedClasses : CLPParts<CLPAssignedClass> { public CLPAssignedClass ItemByClassID(int classID) => L.FirstOrDefault(c => c.Class?.ClassID == classID); }
    public class CLPAssignedClass : CLPPart
    {
        public CLPAssignedClass(int subjectPlanningCohortID) { P("subject_planning_cohort_id", subjectPlanningCohortID); }
        internal CLPAssignedClass(DataRow r) : base(r) { }
        public int AssignedClassID => G<int>("assigned_class_id");
        public CLPClassSummary Class { get => G<CLPClassSummary>("class"); set { P("class", value); P("class_id", value?.ClassID); } }
        public bool AnyLessonsTaught { get => G<bool>("any_lessons_taught"); set => P("any_lessons_taught", value); }
    }
    public class CLPAppliedStudyTopic : CLPPart
    {
        public const int DEFAULT_APPLIED_LESSON_PERIODS = 6;
        internal CLPAppliedStudyTopic(DataRow r) : base(r) { }
        public CLPAppliedStudyTopic(int subjectPlanningCohortID, CLPAcademicYear academicYear)
        { P("subject_planning_cohort_id", subjectPlanningCohortID); AppliedLessonPeriods = DEFAULT_APPLIED_LESSON_PERIODS; StartDate = academicYear?.StartDate ?? DateTime.Today; }
        public int AppliedStudyTopicID => G<int>("applied_study_topic_id");
        public IntegerAttribute AppliedStudyTopicIDAttribute => I("applied_study_topic_id");
        public IntegerAttribute SubjectPlanningCohortIDAttribute => I("subject_planning_cohort_id");
        public int AppliedLessonPeriods { get => G<int>("applied_lesson_periods"); set => P("applied_lesson_periods", value); }
        public DateTime StartDate { get => G<DateTime>("start_date"); set => P("start_date", value); }
        public bool AnyLessonsTaught { get => G<bool>("any_lessons_taught"); set => P("any_lessons_taught", value); }
        /// <summary>End date: start plus the weeks the applied periods take at the given periods per week.</summary>
        public void CalculateEndDate(EntityAttribute lessonPeriodsPerWeek)
        { int w = Math.Max(1, ((IntegerAttribute)lessonPeriodsPerWeek).Value); P("end_date", StartDate.AddDays(7 * Math.Ceiling(AppliedLessonPeriods / (double)w))); }
        public void Assign(CLPAppliedStudyTopic source) => Copy(source);
    }
    public class CLPAppliedStudyTopicAssignedClassSummary : Entity
    {
        public CLPAppliedStudyTopicAssignedClassSummary() { }
        internal CLPAppliedStudyTopicAssignedClassSummary(DataSet ds) : base(ds) { }
        public EntityAttribute NotesAttribute => S("notes");
    }
    /// <summary>From a data set laid out as CLPLessonPlanDetail reads it: 0 the row, 1 subject times (not kept), 2 documents,
    /// 3 learning objective links, 4 applied lesson plans, 5 lesson plans (6-8 their documents, objectives, styles).</summary>
    public class CLPAppliedStudyTopicAssignedClass : CLPAppliedStudyTopicAssignedClassSummary, ICLPStudyTopic
    {
        public CLPAppliedStudyTopicAssignedClass(DataSet ds) : base(ds)
        {
            if (ds.Tables.Count > 5) LessonPlans.Fill(ds.Tables[5], r => new CLPLessonPlan(r));
            if (ds.Tables.Count > 4) AppliedLessonPlans.Fill(ds.Tables[4], r => new CLPAppliedLessonPlan(r, LessonPlans.L.FirstOrDefault(l => Store.Text(l.LessonPlanID) == Store.Text(r["lesson_plan_id"]))));
            if (ds.Tables.Count > 2) Documents = new Documents(ds.Tables[2]);
            if (ds.Tables.Count > 3) LearningObjectives.Fill(ds.Tables[3], r => new CLPStudyTopicLearningObjective(r));
        }
        public int AppliedStudyTopicAssignedClassID => G<int>("applied_study_topic_assigned_class_id");
        public EntityAttribute AppliedStudyTopicAssignedClassIDAttribute => I("applied_study_topic_assigned_class_id");
        public CLPAppliedLessonPlans AppliedLessonPlans { get; } = new CLPAppliedLessonPlans();
        public CLPLessonPlans LessonPlans { get; } = new CLPLessonPlans();
        public Documents Documents { get; } = new Documents();
        public object SuperAuthor => G<int>("super_author_id");
        public CLPStudyTopicLearningObjectives LearningObjectives { get; } = new CLPStudyTopicLearningObjectives();
        internal override IEnumerable<Entity> Parts => AppliedLessonPlans.L;
    }
    public class CLPAppliedLessonPlans : CLPParts<CLPAppliedLessonPlan>
    {
        public int NextDisplayOrder => Next;
        public CLPAppliedLessonPlan ItemByLessonPlanID(int lessonPlanID) => L.FirstOrDefault(a => a.LessonPlan?.LessonPlanID == lessonPlanID);
        public CLPAppliedLessonPlan ItemFirst() => L.OrderBy(a => a.DisplayOrder).FirstOrDefault();
        public void MoveToEnd(CLPAppliedLessonPlan item) { item.DisplayOrder = Next; L.Remove(item); L.Add(item); }
        public string GetAppliedLessonPlansSaveXMLContent() => Rows("applied_lesson_plan_id", "applied_study_topic_assigned_class_id", "lesson_plan_id", "delivery_status_id", "display_order", "evaluation", "observation", "status");
    }
    public class CLPAppliedLessonPlan : CLPPart
    {
        internal CLPAppliedLessonPlan(DataRow r, CLPLessonPlan plan) : base(r) { LessonPlan = plan; }
        public CLPAppliedLessonPlan(int appliedStudyTopicAssignedClassID, CLPLessonPlan lessonPlan) { P("applied_study_topic_assigned_class_id", appliedStudyTopicAssignedClassID); LessonPlan = lessonPlan; P("lesson_plan_id", lessonPlan?.LessonPlanID); }
        public CLPAppliedLessonPlan(CLPAppliedLessonPlan source) { Assign(source); }
        public int AppliedLessonPlanID => G<int>("applied_lesson_plan_id");
        public EntityAttribute AppliedLessonPlanIDAttribute => I("applied_lesson_plan_id");
        public CLPLessonPlan LessonPlan { get; private set; }
        public CLPDeliveryStatus DeliveryStatus { get => CLPCache.DeliveryStatuses?.L.FirstOrDefault(d => Store.Text(d.Val("delivery_status_id")) == Store.Text(Val("delivery_status_id"))); set => P("delivery_status_id", value?.Val("delivery_status_id")); }
        public CLPLessonPlanLoadLevel LoadLevel { get => G<CLPLessonPlanLoadLevel>("load_level"); set => P("load_level", value); }
        public EntityAttribute EvaluationAttribute => S("evaluation");
        public EntityAttribute ObservationAttribute => S("observation");
        public void PopulateFurther(DataTable appliedLessonPlan, DataTable lessonPlan, DataTable notesDocuments, DataRelation learningObjectives, DataRelation learningStyles, ICLPStudyTopic studyTopic)
        {
            if (appliedLessonPlan?.Rows.Count > 0) { Row = appliedLessonPlan.Rows[0]; foreach (var a in At) if (Row.Table.Columns.Contains(a.Key)) { a.Value.Load(Row[a.Key]); a.Value.Clear(); } }
            LessonPlan?.PopulateFurther(lessonPlan, notesDocuments, learningObjectives, learningStyles, studyTopic);
            LoadLevel = CLPLessonPlanLoadLevel.Further;
        }
        public void Assign(CLPAppliedLessonPlan source) { Copy(source); LessonPlan = source.LessonPlan; }
    }

    public class CLPLessonPlans : CLPParts<CLPLessonPlan>
    {
        public IEnumerable Value => L;
        public int NextDisplayOrder => Next;
        public string GetLessonPlansSaveXMLContent() => Rows(CLPLessonPlan.GetLessonPlanSaveXMLColumnNames());
        public string GetLearningObjectivesSaveXMLContent() { var p = new DatabaseXMLParameter(); foreach (var l in L) foreach (var o in l.LearningObjectives.L) p.Add("lesson_plan_id", l.LessonPlanID, "learning_objective_id", o.LearningObjective?.ID); return p.XMLContent(new[] { "lesson_plan_id", "learning_objective_id" }); }
        public string GetLearningStylesSaveXMLContent() { var p = new DatabaseXMLParameter(); foreach (var l in L) foreach (var s in l.Styles) p.Add("lesson_plan_id", l.LessonPlanID, "learning_style_id", s.LearningStyleIDAttribute.Value); return p.XMLContent(new[] { "lesson_plan_id", "learning_style_id" }); }
    }
    public class CLPLessonPlan : CLPPart, IDocumentLinkedEntity
    {
        public const string ENTITY_NAME = "lesson plan";
        internal List<CLPLearningStyle> Styles = new List<CLPLearningStyle>();
        public CLPLessonPlan() { Needed = new[] { "title" }; }
        internal CLPLessonPlan(DataRow r) : base(r) { Needed = new[] { "title" }; }
        public CLPLessonPlan(int studyTopicID) : this() { P("study_topic_id", studyTopicID); P("author_id", Cache.CurrentUser?.PersonID); Active = true; }
        public CLPLessonPlan(CLPLessonPlan source) : this() { Assign(source); }
        public int LessonPlanID => G<int>("lesson_plan_id");
        public IntegerAttribute LessonPlanIDAttribute => I("lesson_plan_id");
        public string Title { get => G<string>("title"); set => P("title", value); }
        public StringAttribute TitleAttribute => S("title");
        public bool Active { get => G<bool>("active"); set => P("active", value); }
        public bool Default { get => G<bool>("default"); set => P("default", value); }
        public int LessonPeriods { get => G<int>("lesson_periods"); set => P("lesson_periods", value); }
        public CLPLessonPlanLoadLevel LoadLevel { get => G<CLPLessonPlanLoadLevel>("load_level"); set => P("load_level", value); }
        public CLPEmployeeSummary Author => CLPCache.Employees?.Find(Val("author_id")) ?? new CLPEmployeeSummary();
        public Documents Documents { get; private set; } = new Documents();
        public CLPStudyTopicLearningObjectives LearningObjectives { get; private set; } = new CLPStudyTopicLearningObjectives();
        public EntityAttribute CreationDateAttribute => A("creation_date", typeof(DateTime));
        public EntityAttribute UpdateDateAttribute => A("update_date", typeof(DateTime));
        /// <summary>Editable by its author, the super author, or anyone when the setup allows all to edit.</summary>
        public bool IsEditable(object superAuthor) => Cache.CurrentUser != null && (Store.Text(Val("author_id")) == Store.Text(Cache.CurrentUser.PersonID)
            || Store.Text(superAuthor) == Store.Text(Cache.CurrentUser.PersonID) || (CLPCache.Setup?.G<bool>("allow_all_edit_lesson_plans") ?? false));
        public void PopulateFurther(DataTable lessonPlan, DataTable notesDocuments, DataRelation learningObjectives, DataRelation learningStyles, ICLPStudyTopic studyTopic)
        {
            DataRow r = lessonPlan?.Rows.Count > 0 ? lessonPlan.Rows[0] : Row;
            Row = r;
            foreach (var a in At) if (r != null && r.Table.Columns.Contains(a.Key)) { a.Value.Load(r[a.Key]); a.Value.Clear(); }
            if (notesDocuments != null) Documents = new Documents(notesDocuments);
            LearningObjectives = new CLPStudyTopicLearningObjectives();
            foreach (var k in Xml.Kids(r, learningObjectives)) LearningObjectives.L.Add(studyTopic?.LearningObjectives.ItemByLearningObjectiveID(Convert.ToInt32(k["learning_objective_id"])) ?? new CLPStudyTopicLearningObjective(k));
            Styles = Xml.Kids(r, learningStyles).Select(k => CLPCache.LearningStyles?.L.FirstOrDefault(s => Store.Text(s.LearningStyleIDAttribute.Value) == Store.Text(k["learning_style_id"]))).Where(s => s != null).ToList();
            LoadLevel = CLPLessonPlanLoadLevel.Full;
        }
        public void BuildLessonPlanIDLoadXML(DatabaseXMLParameter p) => p.Add(this);
        public static string[] GetLessonPlanIDLoadXMLColumnNames() => new[] { "lesson_plan_id" };
        public static string[] GetLessonPlanSaveXMLColumnNames() => new[] { "lesson_plan_id", "study_topic_id", "title", "active", "default", "lesson_periods", "display_order", "author_id", "status" };
        public void SetAttributesReadOnly(bool readOnly) { foreach (var a in At.Values) a.ReadOnly = readOnly; }
        Document IDocumentLinkedEntity.CreateNewDocument() { var d = new Document(); Documents.Add(d); return d; }
        public void Assign(CLPLessonPlan source) { Copy(source); Documents = source.Documents; LearningObjectives = source.LearningObjectives; Styles = source.Styles; }
    }
    public class CLPStudyTopicLearningObjectives : CLPParts<CLPStudyTopicLearningObjective>
    {
        public CLPStudyTopicLearningObjective ItemByLearningObjectiveID(int learningObjectiveID) => L.FirstOrDefault(o => o.Id == learningObjectiveID);
        public object ItemByID(int id) => L.FirstOrDefault(o => o.StudyTopicLearningObjectiveID == id);
        /// <summary>Links whose learning objective is no longer in the cache.</summary>
        public int MissingLearningObjectivesCount => L.Count(o => o.LearningObjective == null);
        public string GetStudyTopicLearningObjectivesSaveXMLContent() => Rows(CLPStudyTopicLearningObjective.GetStudyTopicLearningObjectiveSaveXMLColumnNames());
    }
    public class CLPStudyTopicLearningObjective : CLPPart
    {
        internal CLPStudyTopicLearningObjective(DataRow r) : base(r) { }
        public CLPStudyTopicLearningObjective(int studyTopicID) { P("study_topic_id", studyTopicID); }
        internal int Id => G<int>("learning_objective_id");
        public int StudyTopicLearningObjectiveID => G<int>("study_topic_learning_objective_id");
        public CLPLearningObjective LearningObjective
        {
            get => CLPCache.LearningObjectives?.L.FirstOrDefault(o => o.ID == Id) ?? CLPCache.AllLOs.FirstOrDefault(o => o.ID == Id);
            set => P("learning_objective_id", value?.ID);
        }
        public static string[] GetStudyTopicLearningObjectiveSaveXMLColumnNames() => new[] { "study_topic_learning_objective_id", "study_topic_id", "learning_objective_id", "status" };
        public static string[] GetIDSaveXMLColumnNames(string parentIdColumn) => new[] { parentIdColumn, "learning_objective_id" };
    }
    public class CLPStudyTopicPoSRequirements : CLPParts<CLPStudyTopicPoSRequirement>
    {
        public CLPStudyTopicPoSRequirement ItemByPoSRequirementID(int posRequirementID) => L.FirstOrDefault(o => o.G<int>("pos_requirement_id") == posRequirementID);
        public int MissingPoSRequirementsCount => L.Count(o => o.PoSRequirement == null);
        public string GetStudyTopicPoSRequirementsSaveXMLContent() => Rows(CLPStudyTopicPoSRequirement.GetStudyTopicPoSRequirementSaveXMLColumnNames());
    }
    public class CLPStudyTopicPoSRequirement : CLPPart
    {
        internal CLPStudyTopicPoSRequirement(DataRow r) : base(r) { }
        public CLPStudyTopicPoSRequirement(int studyTopicID) { P("study_topic_id", studyTopicID); }
        public CLPPoSRequirement PoSRequirement { get => CLPCache.AllPoSRs.FirstOrDefault(o => o.ID == G<int>("pos_requirement_id")); set => P("pos_requirement_id", value?.ID); }
        public static string[] GetStudyTopicPoSRequirementSaveXMLColumnNames() => new[] { "study_topic_pos_requirement_id", "study_topic_id", "pos_requirement_id", "status" };
    }
    public class CLPStudyTopicSubjectTimes : CLPParts<CLPStudyTopicSubjectTime>
    {
        public IEnumerable Value => L;
        public int UndeletedCount => L.Count(t => t.Status != CLPStatusEnum.Delete && t.Status != CLPStatusEnum.Deleted && t.Status != CLPStatusEnum.DELETE);
        public CLPSubjectSummary MainSubject => L.FirstOrDefault(t => t.Main)?.Subject;
        public string GetStudyTopicSubjectTimesSaveXMLContent() => Rows(CLPStudyTopicSubjectTime.GetStudyTopicSubjectTimeSaveXMLColumnNames());
    }
    public class CLPStudyTopicSubjectTime : CLPPart
    {
        internal CLPStudyTopicSubjectTime(DataRow r) : base(r) { }
        public CLPStudyTopicSubjectTime(int studyTopicID) { P("study_topic_id", studyTopicID); }
        internal CLPSubjectSummary Subject => CLPCache.Subjects?.ByID(G<int>("subject_code_id"));
        public int Time { get => G<int>("time"); set => P("time", value); }
        public bool Main { get => G<bool>("main"); set => P("main", value); }
        public static string[] GetStudyTopicSubjectTimeSaveXMLColumnNames() => new[] { "study_topic_id", "subject_code_id", "time", "main", "status" };
        public void Assign(CLPStudyTopicSubjectTime source) => Copy(source);
    }
    /// <summary>From a data set: 0 the topic, 1 subject times, 2 nc_year_id rows, 3 PoS requirement links, 4 learning objective links, 5 lesson plans, 6 documents.</summary>
    public class CLPStudyTopic : CLPPart, ICLPStudyTopic, IIDEntity
    {
        public const string ENTITY_NAME = "study topic";
        public CLPStudyTopic() { Needed = new[] { "name" }; S("name").Max = 100; }
        public CLPStudyTopic(DataSet ds) : base(ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null)
        {
            Needed = new[] { "name" }; S("name").Max = 100;
            DataTable t(int i) => ds.Tables.Count > i ? ds.Tables[i] : null;
            SubjectTimes.Fill(t(1), r => new CLPStudyTopicSubjectTime(r));
            if (t(2) != null) foreach (DataRow r in t(2).Rows) if (CLPCache.NCYears?.L.FirstOrDefault(y => Store.Text(y.NCYearIDAttribute.Value) == Store.Text(r["nc_year_id"])) is CLPNCYear y) NCYears.Add(y);
            PoSRequirements.Fill(t(3), r => new CLPStudyTopicPoSRequirement(r));
            LearningObjectives.Fill(t(4), r => new CLPStudyTopicLearningObjective(r));
            LessonPlans.Fill(t(5), r => new CLPLessonPlan(r));
            Documents.Fill(t(6), r => new Document(r));
        }
        public int ID => StudyTopicID;
        public int StudyTopicID => G<int>("study_topic_id");
        public IntegerAttribute StudyTopicIDAttribute => I("study_topic_id");
        public string Name => G<string>("name");
        public StringAttribute NameAttribute => S("name");
        public bool Active { get => G<bool>("active"); set => P("active", value); }
        public int DesiredLessonPeriods { get => G<int>("desired_lesson_periods"); set => P("desired_lesson_periods", value); }
        public CLPNCYears NCYears { get; } = new CLPNCYears();
        public CLPStudyTopicSubjectTimes SubjectTimes { get; } = new CLPStudyTopicSubjectTimes();
        public CLPStudyTopicPoSRequirements PoSRequirements { get; } = new CLPStudyTopicPoSRequirements();
        public CLPStudyTopicLearningObjectives LearningObjectives { get; } = new CLPStudyTopicLearningObjectives();
        public CLPLessonPlans LessonPlans { get; } = new CLPLessonPlans();
        public Documents Documents { get; } = new Documents();
        public object SuperAuthor => G<int>("super_author_id");
        public string[] SubjectCodes => SubjectTimes.L.Select(t => t.Subject?.Code ?? t.G<string>("subject")).ToArray();
        public string[] NCYearCodes => NCYears.L.Select(y => y.Code).ToArray();
        public string[] DocumentTypeCodes => Documents.L.Select(d => d.G<string>("document_type")).Distinct().ToArray();
        public string[] LearningStyleCodes => LessonPlans.L.SelectMany(l => l.Styles).Select(s => s.Code).Distinct().ToArray();
        public EntityAttribute ShortNameAttribute => S("short_name");
        public EntityAttribute OverviewAttribute => S("overview");
        public EntityAttribute DesiredLessonPeriodsAttribute => I("desired_lesson_periods");
        public EntityAttribute ActiveAttribute => B("active");
        public EntityAttribute ContentTemplateAttribute => S("content_template");
        public EntityAttribute EvaluationTemplateAttribute => S("evaluation_template");
        public EntityAttribute ObservationTemplateAttribute => S("observation_template");
        public EntityAttribute ReportTextAttribute => S("report_text");
        internal override IEnumerable<Entity> Parts => SubjectTimes.L.Cast<Entity>().Concat(LessonPlans.L);
        static readonly string[] Cols = { "study_topic_id", "name", "short_name", "overview", "desired_lesson_periods", "active", "content_template", "evaluation_template", "observation_template", "report_text" };
        public string GetStudyTopicNCYearsSaveXMLContent() { var p = new DatabaseXMLParameter(); BuildStudyTopicNCYearsSaveXML(p); return p.XMLContent(CLPNCYear.GetIDSaveXMLColumnNames("study_topic_id")); }
        /// <summary>Exports as &lt;StudyTopic ...&gt; with &lt;SubjectTime subject= time= main=/&gt;, &lt;NCYear code=/&gt;, &lt;LessonPlan ...&gt; (with &lt;LearningStyle code=/&gt;), &lt;Document .../&gt; (binaries base64).</summary>
        public void BuildStudyTopicsExportXML(XmlDocument document, DocumentBinarys binaries)
        {
            var e = ToXml(document, "StudyTopic", Cols);
            foreach (var t in SubjectTimes.L) { t.P("subject", t.Subject?.Code); e.AppendChild(t.ToXml(document, "SubjectTime", "subject", "time", "main")); }
            foreach (var y in NCYears.L) e.AppendChild(y.ToXml(document, "NCYear", "code"));
            foreach (var l in LessonPlans.L)
            { var x = l.ToXml(document, "LessonPlan", "title", "lesson_periods", "active", "default", "display_order"); foreach (var s in l.Styles) x.AppendChild(s.ToXml(document, "LearningStyle", "code")); e.AppendChild(x); }
            foreach (var d in Documents.L)
            {
                var type = CLPCache.DocumentTypes?.L.FirstOrDefault(y => y.IDAttribute.Value == d.G<int>("document_type_id"));
                d.P("document_type", type?.Code ?? d.G<string>("document_type"));
                var x = d.ToXml(document, "Document", Document.Cols.Concat(new[] { "document_type" }).ToArray()); if (binaries?[d.ID] is byte[] b) x.InnerText = Convert.ToBase64String(b); e.AppendChild(x);
                CLPXmlSchema.Lookup(document, type, "DocumentType", "code", "description");
            }
            (document.DocumentElement ?? document.AppendChild(document.CreateElement("StudyTopics"))).AppendChild(e);
            foreach (var t in SubjectTimes.L) CLPXmlSchema.Lookup(document, t.Subject, "Subject", "code", "title");
            foreach (var y in NCYears.L) CLPXmlSchema.Lookup(document, y, "NCYear", "code", "description");
            foreach (var s in LessonPlans.L.SelectMany(l => l.Styles)) CLPXmlSchema.Lookup(document, s, "LearningStyle", "code", "description");
        }
        public void BuildNameLoadXML(DatabaseXMLParameter p) => p.Add(this);
        public void BuildStudyTopicSaveXML(DatabaseXMLParameter p) => p.Add(this);
        public void BuildStudyTopicSubjectTimesSaveXML(DatabaseXMLParameter p) { foreach (var t in SubjectTimes.L) p.Add(t); }
        public void BuildStudyTopicNCYearsSaveXML(DatabaseXMLParameter p) { foreach (var y in NCYears.L) p.Add("study_topic_id", StudyTopicID, "nc_year_id", y.NCYearIDAttribute.Value); }
        public void BuildStudyTopicPoSRequirementsSaveXML(DatabaseXMLParameter p) { foreach (var r in PoSRequirements.L) p.Add(r); }
        public void BuildStudyTopicLearningObjectivesSaveXML(DatabaseXMLParameter p) { foreach (var o in LearningObjectives.L) p.Add(o); }
        public void BuildStudyTopicLessonPlansSaveXML(DatabaseXMLParameter p) { foreach (var l in LessonPlans.L) p.Add(l); }
        public void BuildStudyTopicLessonPlanLearningObjectivesSaveXML(DatabaseXMLParameter p) { foreach (var l in LessonPlans.L) foreach (var o in l.LearningObjectives.L) p.Add("lesson_plan_id", l.LessonPlanID, "learning_objective_id", o.Id); }
        public void BuildStudyTopicLessonPlanLearningStylesSaveXML(DatabaseXMLParameter p) { foreach (var l in LessonPlans.L) foreach (var s in l.Styles) p.Add("lesson_plan_id", l.LessonPlanID, "learning_style_id", s.LearningStyleIDAttribute.Value); }
        public static string[] GetNameLoadXMLColumnNames() => new[] { "study_topic_id", "name" };
        public static string[] GetSaveXMLColumnNames() => Cols;
        internal void Read(XmlElement e, CLPSubjectSummarys subjects, CLPNCYears ncYears, CLPLearningStyles learningStyles, DocumentBinarys binaries)
        {
            foreach (XmlElement t in e.SelectNodes("SubjectTime")) { var st = new CLPStudyTopicSubjectTime(Xml.Row1(t)); st.P("subject_code_id", subjects?.ByCode(t.GetAttribute("subject"))?.ID); SubjectTimes.Add(st); }
            foreach (XmlElement y in e.SelectNodes("NCYear")) if (ncYears?.ByCode(y.GetAttribute("code")) is CLPNCYear n) NCYears.Add(n);
            foreach (XmlElement l in e.SelectNodes("LessonPlan"))
            { var p = new CLPLessonPlan(Xml.Row1(l)); foreach (XmlElement s in l.SelectNodes("LearningStyle")) if (learningStyles?.ByCode(s.GetAttribute("code")) is CLPLearningStyle ls) p.Styles.Add(ls); LessonPlans.Add(p); }
            foreach (XmlElement d in e.SelectNodes("Document")) { var doc = new Document(Xml.Row1(d)); Documents.Add(doc); if (d.InnerText != "") binaries?.Add(doc.ID, Convert.FromBase64String(d.InnerText)); }
        }
    }
    public class CLPStudyTopics : EntityList<CLPStudyTopic>
    {
        public CLPStudyTopics(XmlElement root, CLPSubjectSummarys subjects, CLPNCYears ncYears, DocumentTypes documentTypes, CLPLearningStyles learningStyles, DocumentBinarys binaries)
        {
            foreach (XmlElement e in root.SelectNodes("StudyTopic"))
            { var ds = new DataSet(); ds.Tables.Add(Xml.Row1(e).Table); var t = new CLPStudyTopic(ds); t.Read(e, subjects, ncYears, learningStyles, binaries); L.Add(t); }
        }
    }

    /// <summary>From a data set: 0 the setup row, 1 content, 2 evaluation, 3 observation templates.</summary>
    public class CLPSetup : Entity
    {
        public CLPSetup(DataSet ds) : base(ds)
        {
            LessonContentTemplates = new CLPRichTextTemplates(ds, 1, () => new CLPLessonContentTemplate());
            LessonEvaluationTemplates = new CLPRichTextTemplates(ds, 2, () => new CLPLessonEvaluationTemplate());
            LessonObservationTemplates = new CLPRichTextTemplates(ds, 3, () => new CLPLessonObservationTemplate());
        }
        public EntityAttribute ClassDisplayModeAttribute => I("class_display_mode");
        public EntityAttribute UseAlertAttribute => B("use_alert");
        public EntityAttribute UseNotepadAttribute => B("use_notepad");
        public EntityAttribute UseEvalObsAttribute => B("use_eval_obs");
        public EntityAttribute AlertTextAttribute => S("alert_text");
        public EntityAttribute AllowAllEditLessonPlansAttribute => B("allow_all_edit_lesson_plans");
        public CLPRichTextTemplates LessonContentTemplates { get; }
        public CLPRichTextTemplates LessonEvaluationTemplates { get; }
        public CLPRichTextTemplates LessonObservationTemplates { get; }
        internal override IEnumerable<Entity> Parts => LessonContentTemplates.L.Concat(LessonEvaluationTemplates.L).Concat(LessonObservationTemplates.L);
        public void Assign(CLPSetup source)
        {
            Copy(source);
            LessonContentTemplates.Assign(source.LessonContentTemplates); LessonEvaluationTemplates.Assign(source.LessonEvaluationTemplates); LessonObservationTemplates.Assign(source.LessonObservationTemplates);
        }
    }
    public class CLPRichTextTemplate : CLPPart
    {
        internal CLPRichTextTemplate() { Needed = new[] { "name" }; }
        public bool System { get => G<bool>("system"); set => P("system", value); }
        public EntityAttribute NameAttribute => S("name");
        public EntityAttribute TemplateAttribute => S("template");
        public bool Active { get => G<bool>("active"); set => P("active", value); }
    }
    public class CLPRichTextTemplates : CLPParts<CLPRichTextTemplate>
    {
        internal CLPRichTextTemplates(DataSet ds, int table, Func<CLPRichTextTemplate> make)
        { if (ds != null && ds.Tables.Count > table) Fill(ds.Tables[table], r => { var t = make(); t.Row = r; return t; }); }
        public void Assign(CLPRichTextTemplates source) { L.Clear(); L.AddRange(source.L); }
        public string GetTemplateSaveXMLContent() => Rows("template_id", "name", "template", "system", "active", "status");
    }
    public class CLPLessonContentTemplate : CLPRichTextTemplate
    {
        public const string ENTITY_NAME = "lesson content template";
        public CLPLessonContentTemplate() { }
        public void Assign(CLPLessonContentTemplate source) => Copy(source);
    }
    public class CLPLessonEvaluationTemplate : CLPRichTextTemplate
    {
        public const string ENTITY_NAME = "lesson evaluation template";
        public CLPLessonEvaluationTemplate() { }
        public void Assign(CLPLessonEvaluationTemplate source) => Copy(source);
    }
    public class CLPLessonObservationTemplate : CLPRichTextTemplate
    {
        public const string ENTITY_NAME = "lesson observation template";
        public CLPLessonObservationTemplate() { }
        public void Assign(CLPLessonObservationTemplate source) => Copy(source);
    }
}
