/*
 * Checks CLP business rules on the same clp_jobs store, reusing the CLPJobTests helpers through a
 * static using. The rules covered are which imported items a wizard rejects, holds back or
 * matches, and how swaps renumber lesson plans. They also cover that a viewer login sends no save
 * or delete, which date each lesson-plan procedure receives, and that an import file's root must
 * suit its wizard. Import files are written by Write rather than exported, so each test controls
 * exactly which codes the cache does not know.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;
using Xunit;
using static Tests.CLPJobTests;

namespace Tests
{
    /// <summary>003's CLP rules (import matching, reorders, read-only, dates, schemas) on the store tests/data/clp_jobs.xml.</summary>
    [Collection("symetro")]
    public class CLPRuleTests
    {
        /// <summary>Writes an import file: the root in its namespace, each item in no namespace.</summary>
        static string Write(string name, string root, string ns, params string[] items)
        {
            // xmlns="" is inserted at the first space of each item, so "<Subject code=..." becomes
            // "<Subject xmlns="" code=...", and each item must therefore contain a space after its
            // element name. An item without one makes IndexOf return -1, and Insert then throws.
            System.IO.File.WriteAllText(File(name), "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + root + " xmlns=\"" + ns + "\">"
                + string.Concat(items.Select(i => i.Insert(i.IndexOf(' '), " xmlns=\"\""))) + "</" + root + ">");
            // Returns the same path as File(name), so the caller can pass it straight to
            // LoadImportFile.
            return File(name);
        }

        [Fact]
        public void StudyTopicImportRejectsTopicsWithCodesNotInTheCache()
        {
            LogIn();
            var wizard = new CLPImportStudyTopicsWizard();
            // The file pairs one known and one unknown code of each kind (MA/ZZ, Y7/Y9, WS/XX,
            // VIS/QQ). Every topic except Good refers to exactly one unknown code.
            Assert.True(wizard.LoadImportFile(Write("st-codes", "CLPStudyTopicsRoot", "http://www.schoolinfo.example/CLPST",
                "<Subject code=\"MA\" title=\"Maths\"/>", "<Subject code=\"ZZ\" title=\"Zoology\"/>", "<NCYear code=\"Y7\" description=\"Year 7\"/>", "<NCYear code=\"Y9\" description=\"Year 9\"/>",
                "<DocumentType code=\"WS\" description=\"Worksheet\"/>", "<DocumentType code=\"XX\" description=\"Other\"/>",
                "<LearningStyle code=\"VIS\" description=\"Visual\"/>", "<LearningStyle code=\"QQ\" description=\"Odd\"/>",
                "<StudyTopic name=\"Good\"><SubjectTime subject=\"MA\" time=\"1\" main=\"true\"/><NCYear code=\"Y7\"/><LessonPlan title=\"A\"><LearningStyle code=\"VIS\"/></LessonPlan><Document document_id=\"1\" document_type=\"WS\"/></StudyTopic>",
                "<StudyTopic name=\"Zoo\"><SubjectTime subject=\"ZZ\" time=\"1\" main=\"true\"/></StudyTopic>",
                "<StudyTopic name=\"Year nine\"><NCYear code=\"Y9\"/></StudyTopic>",
                "<StudyTopic name=\"Other doc\"><Document document_id=\"2\" document_type=\"XX\"/></StudyTopic>",
                "<StudyTopic name=\"Odd style\"><LessonPlan title=\"B\"><LearningStyle code=\"QQ\"/></LessonPlan></StudyTopic>")));
            Assert.True(wizard.CheckImportFileFormat());
            wizard.ProcessImportFile();
            Assert.True(wizard.Load());
            wizard.CheckExistingSubjects();
            wizard.CheckExistingNCYears();
            wizard.CheckExistingDocumentTypes();
            wizard.CheckExistingLearningStyles();
            // Unknown subjects and learning styles go to the New lists, while unknown NC years and
            // document types go to the NonExisting lists.
            Assert.Equal("ZZ Y9 XX QQ", Codes(wizard.NewSubjects, x => x.Code) + " " + Codes(wizard.NonExistingNCYears, x => x.Code) + " "
                + Codes(wizard.NonExistingDocumentTypes, x => x.Code) + " " + Codes(wizard.NewLearningStyles, x => x.Code));
            wizard.CheckExistingStudyTopics();
            // With no creation allowed, Good is the only new topic, and each topic that uses an
            // unknown code is rejected, in file order.
            Assert.Equal("Good", Codes(wizard.NewStudyTopics, x => x.Name));
            Assert.Equal("Zoo,Year nine,Other doc,Odd style", Codes(wizard.RejectedStudyTopics, x => x.Name));
            // New subjects and learning styles may be created; unknown NC years and document types may not.
            wizard.CreateNewSubjects = true;
            wizard.CreateNewLearningStyles = true;
            // The rejected list is recomputed only by CheckExistingStudyTopics, so it must run
            // again after the flags change; Zoo and Odd style then pass.
            wizard.CheckExistingStudyTopics();
            Assert.Equal("Year nine,Other doc", Codes(wizard.RejectedStudyTopics, x => x.Name));
        }

        [Fact]
        public void ProgrammeAndStrategyImportsRejectUnknownCodesAndHoldBackMovedItems()
        {
            LogIn();
            var pos = new CLPImportPoSRequirementsWizard();
            // KS9 is unknown, so P8 is rejected. P9 places R2, which the cache holds under H1,
            // beneath a new heading H9, so P9 is held back as a parent change. P1 is a possible
            // match.
            Assert.True(pos.LoadImportFile(Write("pos-codes", "CLPPoSRequirementsRoot", "http://www.symetro.co.uk/CLPPR",
                "<KeyStage code=\"KS3\" description=\"Key stage 3\"/>", "<KeyStage code=\"KS9\" description=\"Key stage 9\"/>", "<Subject code=\"MA\" title=\"Maths\"/>",
                "<ProgrammeOfStudy code=\"P1\" label=\"Maths KS3\" subject=\"MA\" key_stage=\"KS3\"><PoSHeading code=\"H1\" label=\"Number\"><PoSRequirement code=\"R1\" label=\"Add\"/></PoSHeading></ProgrammeOfStudy>",
                "<ProgrammeOfStudy code=\"P8\" label=\"Far\" subject=\"MA\" key_stage=\"KS9\"/>",
                "<ProgrammeOfStudy code=\"P9\" label=\"Moved\" subject=\"MA\" key_stage=\"KS3\"><PoSHeading code=\"H9\" label=\"New\"><PoSRequirement code=\"R2\" label=\"Subtract\"/></PoSHeading></ProgrammeOfStudy>")));
            Assert.True(pos.CheckImportFileFormat());
            pos.ProcessImportFile();
            Assert.True(pos.Load());
            pos.CheckExistingSubjects();
            pos.CheckExistingKeyStages();
            pos.CheckExistingProgrammesOfStudy();
            Assert.Equal("KS9", Codes(pos.NonExistingKeyStages, x => x.Code));
            Assert.Equal("P8 P9 P1", Codes(pos.RejectedProgrammeOfStudys, x => x.Code) + " " + Codes(pos.ParentChangeProgrammeOfStudys, x => x.Code) + " " + Codes(pos.PossibleProgrammeOfStudys, x => x.Code));

            var lo = new CLPImportLearningObjectivesWizard();
            // The same rules apply to learning objectives. Type XX is unknown, so TS8 is rejected,
            // and LO2 appears under a new heading SH9, so TS9 is held back.
            Assert.True(lo.LoadImportFile(Write("lo-codes", "CLPLearningObjectivesRoot", "http://www.curriculum.example/CLPLO",
                "<NCYear code=\"Y7\" description=\"Year 7\"/>", "<TeachingStrategyType code=\"NS\" description=\"National strategy\"/>",
                "<TeachingStrategyType code=\"XX\" description=\"Unknown\"/>", "<Subject code=\"MA\" title=\"Maths\"/>",
                "<TeachingStrategy code=\"TS1\" label=\"Number\" subject=\"MA\" type=\"NS\" nc_years=\"Y7\"><StrategyHeading code=\"SH1\" label=\"Counting\"><LearningObjective code=\"LO1\" label=\"Count to ten\"/></StrategyHeading></TeachingStrategy>",
                "<TeachingStrategy code=\"TS8\" label=\"Odd\" subject=\"MA\" type=\"XX\" nc_years=\"Y7\"/>",
                "<TeachingStrategy code=\"TS9\" label=\"Moved\" subject=\"MA\" type=\"NS\" nc_years=\"Y7\"><StrategyHeading code=\"SH9\" label=\"New\"><LearningObjective code=\"LO2\" label=\"Count back\"/></StrategyHeading></TeachingStrategy>")));
            Assert.True(lo.CheckImportFileFormat());
            lo.ProcessImportFile();
            Assert.True(lo.Load());
            lo.CheckExistingSubjects();
            lo.CheckExistingNCYears();
            lo.CheckExistingTeachingStrategyTypes();
            lo.CheckExistingTeachingStrategies();
            Assert.Equal("XX", Codes(lo.NonExistingTeachingStrategyTypes, x => x.Code));
            Assert.Equal("TS8 TS9 TS1", Codes(lo.RejectedTeachingStrategys, x => x.Code) + " " + Codes(lo.ParentChangeTeachingStrategys, x => x.Code) + " " + Codes(lo.PossibleTeachingStrategys, x => x.Code));
        }

        [Fact]
        public void SwapsExchangeLessonPlansAndAppliedLessonPlansInTheirPlaces()
        {
            LogIn();
            var detail = new CLPStudyTopicDetail();
            Assert.True(detail.Load(new Id(1)));
            var plans = detail.StudyTopic.LessonPlans.Cast<CLPLessonPlan>().ToArray();
            // A swap exchanges both the place in the collection and DisplayOrder: Quarters (102)
            // moves to order 1 and Halves (101) to order 2.
            detail.SwapLessonPlans(plans[0], plans[1]);
            Assert.Equal("102 Quarters 1,101 Halves 2", Codes(detail.StudyTopic.LessonPlans, p => p.LessonPlanID + " " + p.Title + " " + p.DisplayOrder));

            var plan = new CLPSchoolPlanDetail();
            Assert.True(plan.Load(new Id(61)));
            var spc = plan.SchoolPlan.SubjectPlanningCohorts.Cast<CLPSubjectPlanningCohort>().First();
            var adapt = new AdaptCLPAppliedStudyTopic(spc.AppliedStudyTopics.Cast<CLPAppliedStudyTopic>().First(), spc.AssignedClasses.Cast<CLPAssignedClass>().First(), plan.ReferenceDate);
            var applied = adapt.AppliedStudyTopicAssignedClass.AppliedLessonPlans.Cast<CLPAppliedLessonPlan>().ToArray();
            // Applied lesson plans swap the same way, so 202 takes order 1 and 201 takes order 2.
            adapt.SwapAppliedLessonPlans(applied[0], applied[1]);
            Assert.Equal("202 Quarters 1,201 Halves 2", Codes(adapt.AppliedStudyTopicAssignedClass.AppliedLessonPlans, a => a.AppliedLessonPlanID + " " + a.LessonPlan.Title + " " + a.DisplayOrder));
        }

        [Fact]
        public void ReadOnlyProcessesRefuseSaveAndDelete()
        {
            // Logs in as viewer, and each save or delete tried below must return false.
            LogIn("viewer", "look");
            var browser = new CLPStudyTopicBrowser();
            Assert.False(browser.Delete(browser.Browse("", null, null, null, null, null).Cast<CLPStudyTopicSummary>().First()));
            var topic = new CLPStudyTopicDetail();
            Assert.True(topic.Load(new Id(1)));
            topic.StudyTopic.NameAttribute.Value = "Other";
            Assert.False(topic.Save());
            var pos = new CLPProgrammeOfStudyDetail();
            Assert.True(pos.Load(new Id(1)));
            Assert.False(pos.Save());
            var plan = new CLPSchoolPlanDetail();
            Assert.True(plan.Load(new Id(61)));
            Assert.False(plan.Save());
            Assert.False(new CLPSetupDetail().Save());
            var spc = plan.SchoolPlan.SubjectPlanningCohorts.Cast<CLPSubjectPlanningCohort>().First();
            Assert.False(new AdaptCLPAppliedStudyTopic(spc.AppliedStudyTopics.Cast<CLPAppliedStudyTopic>().First(), spc.AssignedClasses.Cast<CLPAssignedClass>().First(), plan.ReferenceDate).Save());
            var lesson = new CLPLessonPlanDetail();
            // Browse and Load both use today's date, and the first delivery found is loaded.
            Assert.True(lesson.Load(new CLPLessonPlanBrowser().Browse(null, null, null, null, DateTime.Today).Cast<CLPLessonPlanDeliverySummary>().First(), DateTime.Today));
            Assert.False(lesson.Save());
            // Besides the false results, no command ending in _Save or _Delete was recorded, so
            // each refusal happens before any database call.
            Assert.DoesNotContain(Cache.CurrentDatabase.Executed, c => c.CommandText.EndsWith("_Save") || c.CommandText.EndsWith("_Delete"));
        }

        [Fact]
        public void LessonPlansAreLoadedAtTheReferenceDateAndSavedAtToday()
        {
            LogIn();
            // Formats with the invariant culture to match the month/day/year text of the procedure
            // parameters.
            string day(DateTime d) => "@effective_date=" + d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            // Browse is given DateTime.MinValue, yet the browse command carries today's date.
            var delivery = new CLPLessonPlanBrowser().Browse(null, null, null, null, DateTime.MinValue).Cast<CLPLessonPlanDeliverySummary>().First();
            Assert.Contains(day(DateTime.Today), Last("CLPLessonPlanBrowser_Browse"));
            var detail = new CLPLessonPlanDetail();
            // The detail loads at the requested date, 3 November 2030, but its Save sends today's
            // date.
            Assert.True(detail.Load(delivery, new DateTime(2030, 11, 3)));
            Assert.Contains(day(new DateTime(2030, 11, 3)), Last("CLPLessonPlanDetail_Load"));
            Assert.True(detail.Save());
            Assert.Contains(day(DateTime.Today), Last("CLPLessonPlanDetail_Save"));
        }

        [Fact]
        public void ImportFilesOfAnotherKindOrRootAreRefused()
        {
            LogIn();
            var wizard = new CLPImportStudyTopicsWizard();
            string refused = null;
            wizard.StudyTopicFormatException = e => refused = e.Message;
            // A file with the programme-of-study root loads without error but fails the study
            // topics format check, which is reported through the callback.
            Assert.True(wizard.LoadImportFile(Write("kind", "CLPPoSRequirementsRoot", "http://www.symetro.co.uk/CLPPR", "<Subject code=\"MA\" title=\"Maths\"/>")));
            Assert.False(wizard.CheckImportFileFormat());
            Assert.Equal("File type failure.", refused);

            // The schemas themselves: a root that none of them declares fails, the study topics root passes.
            var validate = typeof(CLPStudyTopicDetail).Assembly.GetType("SYMETRO.Processes.CLPUtilities+XML").GetMethod("ValidateXMLDocument");
            // ValidateXMLDocument is reached by reflection on the nested XML type of CLPUtilities
            // and invoked as a static method with the document as its only argument.
            var document = new XmlDocument();
            document.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Other xmlns=\"http://www.schoolinfo.example/CLPST\"/>");
            // A root element that the schemas do not declare returns false rather than throwing.
            Assert.False((bool)validate.Invoke(null, new object[] { document }));
            document.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><CLPStudyTopicsRoot xmlns=\"http://www.schoolinfo.example/CLPST\"/>");
            // An empty study topics root in its namespace is valid, so the schema accepts a root
            // with no children.
            Assert.True((bool)validate.Invoke(null, new object[] { document }));
        }
    }
}
