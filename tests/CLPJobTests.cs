/*
 * Exercises each CLP area end to end by logging in against the clp_jobs store and driving its
 * browser, detail, import wizard and reorder processes. Results are checked in two places: in the
 * shared cache (Host), and in the parameter text of the last procedure command the current
 * database recorded. Exported files go to temp paths that the matching import wizard reads back,
 * so each export and import pair is a round trip through the same data. The class is in the xUnit
 * "symetro" collection, so its tests do not run in parallel with other classes in that collection
 * that share the logged-in cache. The small static helpers here are also imported by CLPRuleTests
 * through a static using.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using SYMETRO.Entities;
using SYMETRO.Processes;
using Xunit;
using Host = SYMETRO.Entities.CLPCache;

namespace Tests
{
    /// <summary>One job per CLP area of 003, on the store tests/data/clp_jobs.xml through the SYMETRO stand-in.</summary>
    [Collection("symetro")]
    public class CLPJobTests
    {
        /// <summary>
        /// Load and Copy take an IIDEntity, and this type carries only the key they need, so for
        /// example new Id(61) loads school plan 61 without a summary object.
        /// </summary>
        internal sealed class Id : IIDEntity { public Id(int id) { ID = id; } public int ID { get; set; } }
        internal static string Last(string procedure) => Cache.CurrentDatabase.Executed.Last(c => c.CommandText == "symetro.clp_pix_" + procedure).ToString();
        /// <summary>
        /// Casts the non-generic collection, applies key to each item and joins the results with
        /// commas, so one Assert.Equal checks both the items and their order. The key is dynamic so
        /// that one helper can read members of any entity type. An empty collection yields "",
        /// which the search tests compare against.
        /// </summary>
        internal static string Codes(IEnumerable items, Func<dynamic, object> key) => string.Join(",", items.Cast<object>().Select(i => key(i)));
        /// <summary>
        /// Builds a temp-folder path, so File("pos") gives clp-pos.xml there. Export and
        /// LoadImportFile use the same name, which ties each export to its import.
        /// </summary>
        internal static string File(string name) => Path.Combine(Path.GetTempPath(), "clp-" + name + ".xml");
        /// <summary>
        /// Passes the clp_jobs store name to CLPSubjectTests.LogIn, with admin as the default user.
        /// CLPRuleTests passes the viewer credentials instead.
        /// </summary>
        internal static void LogIn(string user = "admin", string password = "secret") => CLPSubjectTests.LogIn("clp_jobs", user, password);

        [Fact]
        public void PlanningCohortsBrowseDeleteLoadAndSave()
        {
            LogIn();
            var browser = new CLPPlanningCohortBrowser();
            // Each cohort is rendered as its name plus its comma-joined NC year codes, so the
            // expected text checks list order and each cohort's years at once.
            Assert.Equal("Lower Y7,Upper Y8", Codes(browser.Browse("", null, null), c => c.Name + " " + string.Join(",", ((IEnumerable)c.NCYears).Cast<CLPNCYear>().Select(y => y.Code))));
            string refused = null;
            // Delete reports a refusal through this callback and returns false, rather than
            // throwing; the captured message lets the test check which cohort was named.
            browser.PlanningCohortDeleteException = e => refused = e.Message;
            // Deleting the last cached cohort is refused, and the message must contain its name,
            // Upper.
            Assert.False(browser.Delete(Host.PlanningCohorts.Cast<CLPPlanningCohortSummary>().Last()));
            Assert.Contains("Upper", refused);
            var detail = new CLPPlanningCohortDetail();
            Assert.True(detail.Load(new Id(1)));
            ((StringAttribute)detail.PlanningCohort.NameAttribute).Value = "Lower school";
            // The cohort already holds Y7, so adding Y8 must produce two rows in the NC-year XML,
            // with ids 7 and 8.
            detail.PlanningCohort.NCYears.Add(Host.FindNCYearByCode("Y8"));
            Assert.True(detail.Changed());
            Assert.True(detail.Save());
            Assert.Contains("@name=Lower school", Last("CLPPlanningCohortDetail_Save"));
            Assert.Contains("@ncyears_XML=<rows><row nc_year_id=\"7\" /><row nc_year_id=\"8\" /></rows>", Last("CLPPlanningCohortDetail_Save"));
            // After Save, the cache list shows the new name, so a detail save must also update the
            // shared cache and not only the database.
            Assert.Equal("Lower school,Upper", Codes(Host.PlanningCohorts, c => c.Name));
        }

        [Fact]
        public void ClassesBrowseDetailAndSubjectPlanningCohortClasses()
        {
            LogIn();
            Assert.Equal("7A,7Ma", Codes(new CLPClassBrowser().Browse("", null, null), c => c.ShortNameAttribute.Value));
            // The date given to the class detail reaches the load procedure as @effective_date in
            // month/day/year form; 1 October 2030 becomes 10/01/2030.
            var detail = new CLPClassDetail(new DateTime(2030, 10, 1));
            Assert.True(detail.Load(new Id(52)));
            Assert.Equal("Y7", Codes(detail.Class.NCYears, y => y.Code));
            Assert.Contains("@effective_date=10/01/2030", Last("CLPClassDetail_Load"));
            var plan = new CLPSchoolPlanDetail();
            Assert.True(plan.Load(new Id(61)));
            var maths = plan.SchoolPlan.SubjectPlanningCohorts.Cast<CLPSubjectPlanningCohort>().First();
            // Edits the first subject planning cohort of plan 61 at the plan's reference date.
            var edit = new EditCLPSubjectPlanningCohort(maths, plan.SchoolPlan, plan.ReferenceDate);
            // Before any edit, 7A is listed as the pastoral class and 7Ma as the academic class.
            Assert.Equal("7A", Codes(edit.GetPastoralClasses(), c => c.ShortNameAttribute.Value));
            Assert.Equal("7Ma", Codes(edit.GetAcademicClasses(), c => c.ShortNameAttribute.Value));
            // Class moves are recorded as row statuses on AssignedClasses rather than applied at
            // once. Removing pastoral class 51 marks it DELETE, and adding academic class 52 marks
            // it INSERT.
            edit.AddClass(edit.GetAcademicClasses().Cast<CLPClassSummary>().Single());
            edit.RemoveClass(edit.GetPastoralClasses().Cast<CLPClassSummary>().Single());
            Assert.Equal("51 DELETE,52 INSERT", Codes(maths.AssignedClasses, a => a.Class.ClassID + " " + a.Status));
        }

        [Fact]
        public void ProgrammesOfStudyBrowseDeleteExportImportReorderAndSave()
        {
            LogIn();
            var browser = new CLPPoSRequirementBrowser();
            // An empty search returns both programmes; a search ending in * works as a prefix, so
            // "maths*" keeps only P1.
            Assert.Equal("P1,P2", Codes(browser.Browse("", null, null), p => p.Code));
            Assert.Equal("P1", Codes(browser.Browse("maths*", null, null), p => p.Code));
            Assert.Equal("", Codes(browser.Browse("maths (*", null, null), p => p.Code));   // punctuation is plain text
            string refused = null;
            browser.PoSRequirementDeleteException = e => refused = e.Message;
            var heading = (CLPPoSHeading)Host.PoSHeadings.ItemByCode("H1");
            // Deleting heading H1 is refused, and the refusal message must contain Number.
            Assert.False(browser.Delete(heading));
            Assert.Contains("Number", refused);

            var p1 = (CLPProgrammeOfStudy)Host.ProgrammeOfStudys.ItemByCode("P1");
            // Rethrowing from the export handler turns any export failure into a test failure
            // instead of a silent false.
            browser.PoSRequirementExportException = e => throw e;
            browser.Export(p1, File("pos"));
            var wizard = new CLPImportPoSRequirementsWizard();
            // The wizard is driven in a fixed order: load the file, check its format, parse it,
            // load current data, then run each CheckExisting call. The lists asserted next are
            // filled by those CheckExisting calls.
            Assert.True(wizard.LoadImportFile(File("pos")));
            Assert.True(wizard.CheckImportFileFormat());
            wizard.ProcessImportFile();
            Assert.True(wizard.Load());
            wizard.CheckExistingSubjects();
            wizard.CheckExistingKeyStages();
            wizard.CheckExistingProgrammesOfStudy();
            Assert.Equal("MA", Codes(wizard.ExistingSubjects, s => s.Code));
            Assert.Equal("KS3", Codes(wizard.ExistingKeyStages, k => k.Code));
            // Importing the file just exported matches P1 to existing programme 1. Nothing moved
            // to another parent, so the parent-change list stays empty.
            Assert.Equal("P1 1", Codes(wizard.PossibleProgrammeOfStudys, p => p.Code + " " + p.ID));
            Assert.Empty(wizard.ParentChangeProgrammeOfStudys);
            Assert.True(wizard.Save());
            // The save XML keeps the existing keys from the round trip: requirement R2 is written
            // with id 42 under heading 31.
            Assert.Contains("pos_requirement_id=\"42\" pos_heading_id=\"31\" code=\"R2\"", Last("CLPImportPoSRequirementsWizard_Save"));

            heading = (CLPPoSHeading)Host.PoSHeadings.ItemByCode("H1");
            var reorder = new ReorderCLPPoSRequirements(heading, heading.PoSRequirements);
            var r = heading.PoSRequirements.Cast<CLPPoSRequirement>().ToArray();
            // Swapping the first two requirements exchanges their places and display orders. After
            // Save, the cache lists R2 before R1, and requirement 41 is written with display_order
            // 2.
            reorder.SwapPoSRequirement(r[0], r[1]);
            Assert.True(reorder.Save());
            Assert.Equal("R2,R1", Codes(heading.PoSRequirements, x => x.Code));
            Assert.Contains("pos_requirement_id=\"41\" display_order=\"2\"", Last("ReorderCLPPoSRequirements_Save"));

            var detail = new CLPProgrammeOfStudyDetail();
            Assert.True(detail.Load(new Id(1)));
            ((StringAttribute)detail.ProgrammeOfStudy.LabelAttribute).Value = "Maths lower";
            // Saving only a label change still sends the programme's key stage id, 3, so the save
            // procedure receives the whole record and not just the edited field.
            Assert.True(detail.Save());
            Assert.Contains("@label=Maths lower", Last("CLPProgrammeOfStudyDetail_Save"));
            Assert.Contains("@keystage_id=3", Last("CLPProgrammeOfStudyDetail_Save"));
        }

        [Fact]
        public void TeachingStrategiesBrowseDeleteExportImportReorderAndSave()
        {
            LogIn();
            var browser = new CLPLearningObjectiveBrowser();
            Assert.Equal("TS1,TS2", Codes(browser.Browse("", null, null), t => t.Code));
            Assert.Equal("", Codes(browser.Browse("num (*", null, null), t => t.Code));   // punctuation is plain text
            // The third Browse argument filters by NC year, and only TS2 is linked to Y8.
            Assert.Equal("TS2", Codes(browser.Browse("", null, Host.FindNCYearByCode("Y8")), t => t.Code));
            string refused = null;
            browser.LearningObjectiveDeleteException = e => refused = e.Message;
            // Learning objective LO1 cannot be deleted, and the refusal message must quote its
            // label, Count to ten.
            Assert.False(browser.Delete((CLPLearningObjective)Host.LearningObjectives.ItemByCode("LO1")));
            Assert.Contains("Count to ten", refused);

            // Exports TS1 for the round-trip import that follows.
            browser.Export((CLPTeachingStrategy)Host.TeachingStrategys.ItemByCode("TS1"), File("lo"));
            var wizard = new CLPImportLearningObjectivesWizard();
            Assert.True(wizard.LoadImportFile(File("lo")));
            Assert.True(wizard.CheckImportFileFormat());
            wizard.ProcessImportFile();
            Assert.True(wizard.Load());
            wizard.CheckExistingSubjects();
            wizard.CheckExistingNCYears();
            wizard.CheckExistingTeachingStrategyTypes();
            wizard.CheckExistingTeachingStrategies();
            // Every code in the re-imported file is already known: subject MA, year Y7 and
            // strategy type NS.
            Assert.Equal("MA Y7 NS", Codes(wizard.ExistingSubjects, s => s.Code) + " " + Codes(wizard.ExistingNCYears, y => y.Code) + " " + Codes(wizard.ExistingTeachingStrategyTypes, t => t.Code));
            Assert.Equal("TS1 1", Codes(wizard.PossibleTeachingStrategys, t => t.Code + " " + t.ID));
            Assert.Empty(wizard.ParentChangeTeachingStrategys);
            Assert.True(wizard.Save());
            // As with programmes of study, the import save keeps existing keys, here objective 22
            // under heading 11.
            Assert.Contains("learning_objective_id=\"22\" strategy_heading_id=\"11\" code=\"LO2\"", Last("CLPImportLearningObjectivesWizard_Save"));

            var heading = (CLPStrategyHeading)Host.StrategyHeadings.ItemByCode("SH1");
            var reorder = new ReorderCLPLearningObjectives(heading, heading.LearningObjectives);
            var o = heading.LearningObjectives.Cast<CLPLearningObjective>().ToArray();
            // Swapping the first two objectives of SH1 and saving leaves LO2 before LO1 in the
            // cached heading.
            reorder.SwapLearningObjective(o[0], o[1]);
            Assert.True(reorder.Save());
            Assert.Equal("LO2,LO1", Codes(heading.LearningObjectives, x => x.Code));

            var detail = new CLPTeachingStrategyDetail();
            Assert.True(detail.Load(new Id(1)));
            // Teaching strategy 1 loads with its NC year links, here only Y7.
            Assert.Equal("Y7", Codes(detail.TeachingStrategy.NCYears, y => y.Code));
            ((StringAttribute)detail.TeachingStrategy.LabelAttribute).Value = "Numbers";
            Assert.True(detail.Save());
            Assert.Contains("@label=Numbers", Last("CLPTeachingStrategyDetail_Save"));
        }

        [Fact]
        public void SchoolPlansBrowseLoadCopyAndSaveWithAppliedTopicsAndDates()
        {
            LogIn();
            var browser = new CLPSchoolPlanBrowser();
            // This browser takes two arguments, and its plans are identified by
            // SchoolPlanIDAttribute, 61 and 62.
            Assert.Equal("61,62", Codes(browser.Browse("", null), p => p.SchoolPlanIDAttribute));
            string refused = null;
            browser.SchoolPlanDeleteException = e => refused = e.Message;
            // Deleting the last plan is refused, and the message names it, Plan 2029.
            Assert.False(browser.Delete(browser.Browse("", null).Cast<CLPSchoolPlanSummary>().Last()));
            Assert.Contains("Plan 2029", refused);

            var detail = new CLPSchoolPlanDetail();
            Assert.True(detail.Load(new Id(61)));
            // Load sets ReferenceDate; for plan 61 it is 1 September 2030.
            Assert.Equal(new DateTime(2030, 9, 1), detail.ReferenceDate);
            var spc = detail.SchoolPlan.SubjectPlanningCohorts.Cast<CLPSubjectPlanningCohort>().First();
            Assert.Equal("81,82", Codes(spc.AppliedStudyTopics, a => a.AppliedStudyTopicID));
            // Both selectors read their dates from the plan's academic year. The reference-date
            // list has one more date, 2029-12-01, so the two selectors do not offer the same
            // dates.
            Assert.Equal("2030-10-05,2031-03-02", Codes(new SelectCLPLinearDate(detail.SchoolPlan.AcademicYear).LinearDates, d => d.ToString("yyyy-MM-dd")));
            Assert.Equal("2029-12-01,2030-10-05,2031-03-02", Codes(new SelectCLPReferenceDate(detail.SchoolPlan.AcademicYear).LinearDates, d => d.ToString("yyyy-MM-dd")));

            // Copy loads plan 61 as the basis for a new plan. After renaming, Save writes the
            // copied description and applied topics, and the plan receives the new ID 63.
            Assert.True(detail.Copy(new Id(61)));
            ((StringAttribute)detail.SchoolPlan.NameAttribute).Value = "Copy";
            Assert.True(detail.Save());
            string saved = Last("CLPSchoolPlanDetail_Save");
            Assert.Contains("@name=Copy", saved);
            Assert.Contains("@description=Whole school", saved);
            // Applied study topic rows are copied with their lesson periods; for example, topic 92
            // keeps 4.
            Assert.Contains("study_topic_id=\"92\" applied_lesson_periods=\"4\"", saved);
            Assert.Equal(63, detail.SchoolPlan.SchoolPlanID);
        }

        [Fact]
        public void SetupLoadSaveAndTemplates()
        {
            LogIn();
            var setup = new CLPSetupDetail();
            // Setup is filled when the process is constructed, without a Load call, and holds the
            // templates Plain and Three part.
            Assert.Equal("Plain,Three part", Codes(setup.Setup.LessonContentTemplates, t => ((StringAttribute)t.NameAttribute).Value));
            var added = setup.CreateNewLessonContentTemplate();
            ((StringAttribute)added.NameAttribute).Value = "Starter";
            setup.AddLessonContentTemplate(added);
            // Deleting the second template, Three part, keeps it in the save XML with status
            // Archive rather than dropping the row.
            setup.DeleteLessonContentTemplate(setup.Setup.LessonContentTemplates.Cast<CLPLessonContentTemplate>().ElementAt(1));
            // The first template, Plain, is opened as a rich-text template, and its name attribute
            // must come out read-only.
            var system = new EditCLPRichTextTemplate(setup.Setup.LessonContentTemplates.Cast<CLPRichTextTemplate>().First(), setup.Setup.LessonContentTemplates);
            Assert.True(system.RichTextTemplate.NameAttribute.ReadOnly);
            ((BoolAttribute)setup.Setup.UseAlertAttribute).IsNull = false;
            ((StringAttribute)setup.Setup.AlertTextAttribute).Value = "Check plans";
            // Clearing IsNull on UseAlert and setting the alert text are enough for Changed to be
            // true.
            Assert.True(setup.Changed());
            Assert.True(setup.Save());
            string saved = Last("CLPSetupDetail_Save");
            Assert.Contains("@alert_text=Check plans", saved);
            Assert.Contains("name=\"Three part\" template=\"a|b|c\" system=\"false\" active=\"true\" status=\"Archive\"", saved);
            // The added Starter row has no template text and is written with status New.
            Assert.Contains("name=\"Starter\" system=\"false\" active=\"true\" status=\"New\"", saved);
            // After Save, the cache drops the archived template and includes Starter.
            Assert.Equal("Plain,Starter", Codes(Host.LessonContentTemplates, t => ((StringAttribute)t.NameAttribute).Value));
        }
    

        [Fact]
        public void StudyTopicsBrowseDeleteEditSaveExportAndImport()
        {
            LogIn();
            var browser = new CLPStudyTopicBrowser();
            // All six Browse filters are empty or null here, so the browser lists topics 1 and 2.
            Assert.Equal("1,2", Codes(browser.Browse("", null, null, null, null, null), t => t.StudyTopicID));
            string refused = null;
            browser.StudyTopicDeleteException = e => refused = e.Message;
            Assert.False(browser.Delete(browser.Browse("", null, null, null, null, null).Cast<CLPStudyTopicSummary>().Last()));
            // Deleting topic 2 is refused, and the message names it, Shapes.
            Assert.Contains("Shapes", refused);

            var detail = new CLPStudyTopicDetail();
            Assert.True(detail.Load(new Id(1)));
            var topic = detail.StudyTopic;
            topic.NameAttribute.Value = "Fractions 1";
            // Takes a snapshot before editing, so times[0] and times[1] can still be checked after
            // the collection changes.
            var times = topic.SubjectTimes.Cast<CLPStudyTopicSubjectTime>().ToArray();
            detail.DeleteSubjectTime(times[1]);
            var time = detail.CreateNewSubjectTime();
            // New subject times start as not main. SetMain then makes the new time main and clears
            // Main on the previous main time.
            Assert.False(time.Main);
            time.Time = 45;
            detail.AddSubjectTime(time);
            detail.SetMain(time);
            Assert.False(times[0].Main);
            // Adds every requirement under H1 and then removes R1, so the saved requirement XML
            // holds only requirement 42.
            detail.AddPoSRequirements(((CLPPoSHeading)Host.PoSHeadings.ItemByCode("H1")).PoSRequirements);
            detail.RemovePoSRequirement((CLPPoSRequirement)Host.PoSRequirements.ItemByCode("R1"));
            detail.AddLearningObjectives(((CLPStrategyHeading)Host.StrategyHeadings.ItemByCode("SH1")).LearningObjectives);
            // The new plan Thirds is written with default flags and display_order 3, after the two
            // existing plans.
            var plan = detail.CreateNewLessonPlan();
            plan.Title = "Thirds";
            detail.AddLessonPlan(plan);
            // Deletes the second plan, Quarters (102), which is written as MarkedAsDeleted rather
            // than left out.
            detail.DeleteLessonPlan(topic.LessonPlans.Cast<CLPLessonPlan>().ElementAt(1));
            string message = null;
            detail.StudyTopicSaveMessage = m => message = m;
            Assert.True(detail.Save());
            // Save reports a message through StudyTopicSaveMessage, and here the message must
            // mention applied.
            Assert.Contains("applied", message);
            string saved = Last("CLPStudyTopicDetail_Save");
            Assert.Contains("@name=Fractions 1", saved);
            // The kept time for subject 1 is now written with main false because SetMain moved
            // main to the new time. The deleted time for subject 2 keeps its values but is flagged
            // MarkedAsDeleted.
            Assert.Contains("subject_code_id=\"1\" time=\"60\" main=\"false\"", saved);
            Assert.Contains("subject_code_id=\"2\" time=\"30\" main=\"false\" status=\"MarkedAsDeleted\"", saved);
            Assert.Contains("time=\"45\" main=\"true\" status=\"MarkedAsNew\"", saved);
            Assert.Contains("@pos_requirements_XML=<rows><row study_topic_id=\"1\" pos_requirement_id=\"42\" /></rows>", saved);
            Assert.Contains("learning_objective_id=\"21\" /><row study_topic_id=\"1\" learning_objective_id=\"22\" /></rows>", saved);
            Assert.Contains("lesson_plan_id=\"102\" study_topic_id=\"1\" title=\"Quarters\"", saved);
            Assert.Contains("status=\"MarkedAsDeleted\" /><row study_topic_id=\"1\" title=\"Thirds\" active=\"true\" default=\"false\" lesson_periods=\"1\" display_order=\"3\" author_id=\"7\" status=\"MarkedAsNew\"", saved);

            detail.StudyTopicExportException = e => throw e;
            detail.Export(File("st"));
            // Export sends the topic's lesson plan ids, 101 and 103, to the PopulateFurther
            // procedure; 102 was deleted by the save above.
            Assert.Contains("@lesson_plan_ids_XML=<rows><row lesson_plan_id=\"101\" /><row lesson_plan_id=\"103\" /></rows>", Last("CLPStudyTopicDetail_PopulateFurther"));
            var wizard = new CLPImportStudyTopicsWizard();
            Assert.True(wizard.LoadImportFile(File("st")));
            Assert.True(wizard.CheckImportFileFormat());
            wizard.ProcessImportFile();
            Assert.True(wizard.Load());
            wizard.CheckExistingSubjects();
            wizard.CheckExistingNCYears();
            wizard.CheckExistingDocumentTypes();
            wizard.CheckExistingLearningStyles();
            wizard.CheckExistingStudyTopics();
            Assert.Equal("MA Y7 WS VIS", Codes(wizard.ExistingSubjects, x => x.Code) + " " + Codes(wizard.ExistingNCYears, x => x.Code) + " "
                + Codes(wizard.ExistingDocumentTypes, x => x.Code) + " " + Codes(wizard.ExistingLearningStyles, x => x.Code));
            // The re-imported topic matches Fractions 1 by its ID 1, so it is neither new nor
            // rejected.
            Assert.Equal("Fractions 1 1", Codes(wizard.PossibleMatchStudyTopicsLPs, x => x.Name + " " + x.StudyTopicID));
            Assert.Empty(wizard.NewStudyTopics);
            Assert.Empty(wizard.RejectedStudyTopics);
        }

        [Fact]
        public void LessonPlansBrowseLoadNextSaveAdaptAndClassNotes()
        {
            LogIn();
            // The fifth Browse argument is the date, and on 1 October 2030 the browser lists
            // deliveries 201 and 202.
            var deliveries = new CLPLessonPlanBrowser().Browse(null, null, null, null, new DateTime(2030, 10, 1)).Cast<CLPLessonPlanDeliverySummary>().ToArray();
            Assert.Equal("201,202", Codes(deliveries, d => d.AppliedLessonPlanID));
            var detail = new CLPLessonPlanDetail();
            // The first delivery loads the lesson Halves for class 7Ma, with learning objective
            // LO1.
            Assert.True(detail.Load(deliveries[0], new DateTime(2030, 10, 1)));
            Assert.Equal("Halves 7Ma LO1", detail.LessonPlan.Title + " " + detail.Class.ShortNameAttribute.Value + " "
                + Codes(detail.LessonPlan.LearningObjectives, o => o.LearningObjective.Code));
            // LoadNextPrevious switches the same detail to another delivery by its applied id,
            // replacing Halves with Quarters.
            Assert.True(detail.LoadNextPrevious(deliveries[1].AppliedLessonPlanID));
            Assert.Equal("Quarters 202", detail.LessonPlan.Title + " " + detail.AppliedLessonPlan.AppliedLessonPlanID);

            // The notes editor works on the detail's AppliedStudyTopicAssignedClass, so the notes
            // typed here are sent later by the lesson plan's own Save.
            var notes = new EditCLPStudyTopicClassNotes(detail.AppliedStudyTopicAssignedClass, detail.StudyTopic, detail.Class, detail.ReferenceDate);
            ((StringAttribute)notes.AppliedStudyTopicAssignedClass.NotesAttribute).Value = "Set 2 needs more time";
            Assert.True(notes.Changed() && notes.Valid());
            detail.LessonPlan.Title = "Quarters two";
            ((StringAttribute)detail.AppliedLessonPlan.EvaluationAttribute).Value = "Went well";
            string message = null;
            detail.LessonPlanDeliveryStatusChanged = m => message = m;
            Assert.True(detail.Save());
            // The delivery-status message ends with the edited title in quotes.
            Assert.EndsWith("'Quarters two'", message);
            string saved = Last("CLPLessonPlanDetail_Save");
            // The save targets delivery 202 and carries the evaluation, the class notes and the
            // lesson-plan row with the edited title in one command.
            Assert.Contains("@applied_lesson_plan_id=202, ", saved);
            Assert.Contains("@evaluation=Went well", saved);
            Assert.Contains("@notes=Set 2 needs more time", saved);
            Assert.Contains("@lesson_plan_learning_styles_XML=<rows><row lesson_plan_id=\"102\" learning_style_id=\"1\" /></rows>", saved);
            Assert.Contains("title=\"Quarters two\" active=\"true\" display_order=\"1\" author_id=\"7\" status=\"Pending\"", saved);

            var plan = new CLPSchoolPlanDetail();
            Assert.True(plan.Load(new Id(61)));
            var spc = plan.SchoolPlan.SubjectPlanningCohorts.Cast<CLPSubjectPlanningCohort>().First();
            var adapt = new AdaptCLPAppliedStudyTopic(spc.AppliedStudyTopics.Cast<CLPAppliedStudyTopic>().First(), spc.AssignedClasses.Cast<CLPAssignedClass>().First(), plan.ReferenceDate);
            // Constructing the adapt process loads applied topic 81 for assigned class 85 at once;
            // there is no separate Load call.
            Assert.Contains("@applied_study_topic_id=81, @assigned_class_id=85", Last("AdaptCLPAppliedStudyTopic_Load"));
            var astac = adapt.AppliedStudyTopicAssignedClass;
            // Appends the last lesson plan, Thirds, as New with order 2. The first applied plan,
            // Halves, stays in the list marked Deleted rather than being removed.
            var added = adapt.AddAppliedLessonPlan(astac.LessonPlans.Cast<CLPLessonPlan>().Last());
            adapt.RemoveAppliedLessonPlan(astac.AppliedLessonPlans.Cast<CLPAppliedLessonPlan>().First());
            Assert.Equal("Halves 1 Deleted,Quarters 1 Unchanged,Thirds 2 New", Codes(astac.AppliedLessonPlans, a => a.LessonPlan.Title + " " + a.DisplayOrder + " " + a.Status));
            Assert.True(adapt.Save());
            saved = Last("AdaptCLPAppliedStudyTopic_Save");
            // The deleted row keeps its id 201. The new row has no applied_lesson_plan_id and is
            // written with delivery_status_id 3 and display_order 2.
            Assert.Contains("applied_lesson_plan_id=\"201\" applied_study_topic_assigned_class_id=\"301\" lesson_plan_id=\"101\" delivery_status_id=\"1\" display_order=\"1\" status=\"Deleted\"", saved);
            Assert.Contains("<row applied_study_topic_assigned_class_id=\"301\" lesson_plan_id=\"103\" delivery_status_id=\"3\" display_order=\"2\" status=\"New\" />", saved);
        }
    }
}
