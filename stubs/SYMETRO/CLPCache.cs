// Part of the stand-in for the SYMETRO host: the CLP cache and the CLP XML schema helpers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace SYMETRO.Entities
{
    /// <summary>
    /// The CLP lookups of the session. Populate takes the data set the procedure
    /// symetro.clp_pix_CLPCache_Populate answers, its tables picked by name: subjects,
    /// subject_nc_years, nc_years, key_stages, planning_cohorts, planning_cohort_nc_years,
    /// academic_years, employees, linear_dates (column date), delivery_statuses,
    /// school_plan_statuses, teaching_strategy_types, learning_styles, document_types,
    /// teaching_strategies, teaching_strategy_nc_years, strategy_headings, learning_objectives,
    /// programmes_of_study, pos_headings, pos_requirements, setup (+ content_templates,
    /// evaluation_templates, observation_templates). A missing table gives an empty list.
    /// </summary>
    public static class CLPCache
    {
        public static bool Initialised { get; private set; }
        internal static void Reset() { Initialised = false; }
        static DataTable T(DataSet ds, string n) => ds.Tables.Contains(n) ? ds.Tables[n] : new DataTable(n);
        static DataRelation R(DataSet ds, string parent, string child, string col)
        {
            if (!ds.Tables.Contains(parent) || !ds.Tables.Contains(child)) return null;
            var rel = ds.Relations.Cast<DataRelation>().FirstOrDefault(r => r.ParentTable.TableName == parent && r.ChildTable.TableName == child);
            return rel ?? ds.Relations.Add(parent + "_" + child, ds.Tables[parent].Columns[col], ds.Tables[child].Columns[col], false);
        }

        public static void Populate(DataSet dataSet)
        {
            var ds = dataSet;
            KeyStages = new CLPKeyStages(T(ds, "key_stages"));
            NCYears = new CLPNCYears(T(ds, "nc_years"));
            Employees = new CLPEmployeeSummarys(T(ds, "employees"));
            PopulateSubjects(T(ds, "subjects"), R(ds, "subjects", "subject_nc_years", "subject_code_id"));
            PlanningCohorts = new CLPPlanningCohortSummarys(T(ds, "planning_cohorts"), R(ds, "planning_cohorts", "planning_cohort_nc_years", "planning_cohort_id"));
            AcademicYears = new CLPAcademicYears(T(ds, "academic_years"));
            LinearDates = new CLPLinearDates(T(ds, "linear_dates").Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["date"], System.Globalization.CultureInfo.InvariantCulture)));
            DeliveryStatuses = new CLPDeliveryStatuses(T(ds, "delivery_statuses"));
            SchoolPlanStatuses = new CLPSchoolPlanStatuses(T(ds, "school_plan_statuses"));
            TeachingStrategyTypes = new CLPTeachingStrategyTypes(T(ds, "teaching_strategy_types"));
            PopulateLearningStyles(T(ds, "learning_styles"));
            DocumentTypes = new DocumentTypes(T(ds, "document_types"));
            PopulateLOs(T(ds, "teaching_strategies"), R(ds, "teaching_strategies", "teaching_strategy_nc_years", "teaching_strategy_id"), T(ds, "strategy_headings"), T(ds, "learning_objectives"));
            PopulatePoSRs(T(ds, "programmes_of_study"), T(ds, "pos_headings"), T(ds, "pos_requirements"));
            var setup = new DataSet();
            foreach (var n in new[] { "setup", "content_templates", "evaluation_templates", "observation_templates" }) setup.Tables.Add(T(ds, n).Copy());
            Setup = new CLPSetup(setup);
            Initialised = true;
        }
        public static void PopulateSubjects(DataTable subjects, DataRelation subjectNCYears) => Subjects = new CLPSubjectSummarys(subjects, subjectNCYears);
        public static void PopulateLearningStyles(DataTable learningStyles) => LearningStyles = new CLPLearningStyles(learningStyles);

        /// <summary>Builds the trees: headings by parent_heading_id (empty for top level), items by their heading's id.</summary>
        static void Tree<R, H, I>(IEnumerable<R> roots, string rootCol, DataTable heads, Func<DataRow, H> mkH, string headCol, DataTable items, Func<DataRow, I> mkI,
            Action<R, H> addTop, Action<H, H> addSub, Action<H, I> addItem) where R : Entity where H : Entity where I : Entity
        {
            var hs = heads.Rows.Cast<DataRow>().Select(mkH).ToList();
            foreach (var h in hs)
            {
                var parent = hs.FirstOrDefault(p => Store.Text(p.Val(headCol)) == Store.Text(h.Val("parent_heading_id")) && Store.Text(h.Val("parent_heading_id")) != "");
                if (parent != null) addSub(parent, h);
                else if (roots.FirstOrDefault(r => Store.Text(r.Val(rootCol)) == Store.Text(h.Val(rootCol))) is R root) addTop(root, h);
            }
            foreach (var i in items.Rows.Cast<DataRow>().Select(mkI))
                if (hs.FirstOrDefault(h => Store.Text(h.Val(headCol)) == Store.Text(i.Val(headCol))) is H h) addItem(h, i);
        }
        public static void PopulatePoSRs(DataTable programmesOfStudy, DataTable posHeadings, DataTable posRequirements)
        {
            ProgrammeOfStudys = new CLPProgrammeOfStudys();
            foreach (DataRow r in programmesOfStudy.Rows) ProgrammeOfStudys.Add(new CLPProgrammeOfStudy(r));
            Tree(ProgrammeOfStudys.L, "programme_of_study_id", posHeadings, r => new CLPPoSHeading(r), "pos_heading_id", posRequirements, r => new CLPPoSRequirement(r),
                (p, h) => { h.ProgrammeOfStudy = p; p.PoSHeadings.L.Add(h); }, (p, h) => { h.ParentHeading = p; h.ProgrammeOfStudy = p.ProgrammeOfStudy; p.PoSHeadings.L.Add(h); },
                (h, i) => { i.ParentHeading = h; h.PoSRequirements.L.Add(i); });
            PoSHeadings = new CLPPoSHeadings(); PoSHeadings.L.AddRange(ProgrammeOfStudys.L.SelectMany(p => p.Heads));
            PoSRequirements = new CLPPoSRequirements(); PoSRequirements.L.AddRange(AllPoSRs);
        }
        public static void PopulateLOs(DataTable teachingStrategies, DataRelation teachingStrategyNCYears, DataTable strategyHeadings, DataTable learningObjectives)
        {
            TeachingStrategys = new CLPTeachingStrategys();
            foreach (DataRow r in teachingStrategies.Rows) TeachingStrategys.Add(new CLPTeachingStrategy(r, teachingStrategyNCYears));
            Tree(TeachingStrategys.L, "teaching_strategy_id", strategyHeadings, r => new CLPStrategyHeading(r), "strategy_heading_id", learningObjectives, r => new CLPLearningObjective(r),
                (t, h) => { h.TeachingStrategy = t; t.StrategyHeadings.L.Add(h); }, (p, h) => { h.ParentHeading = p; h.TeachingStrategy = p.TeachingStrategy; p.StrategyHeadings.L.Add(h); },
                (h, i) => { i.ParentHeading = h; h.LearningObjectives.L.Add(i); });
            StrategyHeadings = new CLPStrategyHeadings(); StrategyHeadings.L.AddRange(TeachingStrategys.L.SelectMany(t => t.Heads));
            LearningObjectives = new CLPLearningObjectives(); LearningObjectives.L.AddRange(AllLOs);
        }
        internal static IEnumerable<CLPLearningObjective> AllLOs => TeachingStrategys?.L.SelectMany(t => t.LOs) ?? Enumerable.Empty<CLPLearningObjective>();
        internal static IEnumerable<CLPPoSRequirement> AllPoSRs => ProgrammeOfStudys?.L.SelectMany(p => p.Heads.SelectMany(h => h.PoSRequirements.L)) ?? Enumerable.Empty<CLPPoSRequirement>();

        public static string DefaultSchoolPlanExportDirectory { get; set; }
        public static string DefaultPoSRequirementExportDirectory { get; set; }
        public static string DefaultLearningObjectiveExportDirectory { get; set; }
        public static string DefaultStudyTopicExportDirectory { get; set; }
        public static string DefaultPoSRequirementImportDirectory { get; set; }
        public static string DefaultLearningObjectiveImportDirectory { get; set; }
        public static string DefaultStudyTopicImportDirectory { get; set; }
        public static bool AlwaysAllowEditSubjectCodes { get; set; }

        public static string AnyText => "<Any>";
        public static string UnknownText => "<Unknown>";
        public static CLPAcademicYears AcademicYears { get; private set; }
        public static CLPAcademicYear AcademicYearAny { get; } = new CLPAcademicYear(null);
        public static CLPActive ActiveAny { get; } = new CLPActive(Cache.WildcardAny);
        public static CLPActive ActiveTrue { get; } = new CLPActive("1");
        public static CLPActive ActiveFalse { get; } = new CLPActive("0");
        public static CLPSubjectSummarys Subjects { get; private set; }
        public static CLPSubjectSummary SubjectAny { get; } = new CLPSubjectSummary(Cache.WildcardAny, AnyText);
        public static CLPSubjectSummary SubjectNone { get; } = new CLPSubjectSummary("", "<None>");
        public static CLPSubjectSummary FindSubjectByCode(string code) => Subjects?.ByCode(code);
        public static CLPKeyStages KeyStages { get; private set; }
        public static CLPKeyStage KeyStageAny { get; } = new CLPKeyStage(null);
        public static CLPKeyStage FindKeyStageByCode(string code) => KeyStages?.ByCode(code);
        public static CLPNCYears NCYears { get; private set; }
        public static CLPNCYear NCYearAny { get; } = new CLPNCYear(Cache.WildcardAny, AnyText);
        public static CLPNCYear FindNCYearByCode(string code) => NCYears?.ByCode(code);
        public static CLPPlanningCohortSummarys PlanningCohorts { get; private set; }
        public static CLPPlanningCohortSummary PlanningCohortAny { get; } = new CLPPlanningCohortSummary(AnyText);
        public static CLPProgrammeOfStudys ProgrammeOfStudys { get; private set; }
        public static CLPPoSHeadings PoSHeadings { get; private set; }
        public static CLPPoSRequirements PoSRequirements { get; private set; }
        public static CLPTeachingStrategys TeachingStrategys { get; private set; }
        public static CLPStrategyHeadings StrategyHeadings { get; private set; }
        public static CLPLearningObjectives LearningObjectives { get; private set; }
        public static CLPDeliveryStatuses DeliveryStatuses { get; private set; }
        public static CLPSchoolPlanStatuses SchoolPlanStatuses { get; private set; }
        internal static CLPTeachingStrategyTypes TeachingStrategyTypes { get; private set; }
        public static CLPTeachingStrategyType FindTeachingStrategyTypeByCode(string code) => TeachingStrategyTypes?.ByCode(code);
        internal static CLPLearningStyles LearningStyles { get; private set; }
        public static CLPLearningStyle FindLearningStyleByCode(string code) => LearningStyles?.ByCode(code);
        internal static DocumentTypes DocumentTypes { get; private set; }
        public static DocumentType FindDocumentTypeByCode(string code) => DocumentTypes?.ByCode(code);
        internal static CLPEmployeeSummarys Employees { get; private set; }
        public static CLPLinearDates LinearDates { get; private set; }
        public static CLPSetup Setup { get; private set; }
        public static CLPRichTextTemplates LessonContentTemplates => Setup?.LessonContentTemplates;
        public static CLPRichTextTemplates LessonEvaluationTemplates => Setup?.LessonEvaluationTemplates;
        public static CLPRichTextTemplates LessonObservationTemplates => Setup?.LessonObservationTemplates;

        /// <summary>The reference date: today, inside the current academic year.</summary>
        public static DateTime DefaultReferenceDate => DateTime.Today;
        public static DateTime LastChosenReferenceDate { get; set; } = DateTime.Today;
        public static bool ReferenceDatePromptRequired { get; set; } = true;
        /// <summary>True when the logged-in user is among the cached employees.</summary>
        public static bool InEmployeeTable => LoggedOnUser != null;
        public static CLPEmployeeSummary LoggedOnUser => Employees?.Find(Cache.CurrentUser?.PersonID);
    }

    public static class CLPXmlSchema
    {
        // The roots and namespaces that 003's import wizards check; the items below the root are in no namespace.
        static XmlDocument New(string root, string ns) { var d = new XmlDocument(); d.AppendChild(d.CreateXmlDeclaration("1.0", "utf-8", null)); d.AppendChild(d.CreateElement(root, ns)); return d; }
        public static XmlDocument CreateNewLODocument() => New("CLPLearningObjectivesRoot", "http://www.curriculum.example/CLPLO");
        public static XmlDocument CreateNewPoSRDocument() => New("CLPPoSRequirementsRoot", "http://www.symetro.co.uk/CLPPR");
        public static XmlDocument CreateNewSTDocument() => New("CLPStudyTopicsRoot", "http://www.schoolinfo.example/CLPST");
        /// <summary>Adds a lookup (Subject, KeyStage, NCYear, ...) to the document's root once per code.</summary>
        internal static void Lookup(XmlDocument d, Entity e, string tag, params string[] cols)
        {
            if (e == null || d.DocumentElement.ChildNodes.OfType<XmlElement>().Any(x => x.LocalName == tag && x.GetAttribute("code") == e.Cd)) return;
            d.DocumentElement.PrependChild(e.ToXml(d, tag, cols));
        }
        /// <summary>Reads &lt;DocumentType code= description=/&gt; children of root into the list.</summary>
        public static void ProcessDocumentTypesFromXML(XmlElement root, DocumentTypes documentTypes)
        { foreach (XmlElement e in root.SelectNodes("DocumentType")) documentTypes.L.Add(new DocumentType(Xml.Row1(e))); }
    }
}
