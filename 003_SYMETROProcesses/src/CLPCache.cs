/*
 * Fills the shared CLP lookup cache held in SYMETRO.Entities.CLPCache and stands in front of it
 * for the process classes. Populate always calls Populate on the general lookup and
 * document-management caches. Then, only while the entity cache is not initialised, it runs one
 * stored procedure for the current user, reads seven default import and export folders from a
 * per-user INI file and reads one application setting. The seven setters write a folder to that
 * INI file and then to the in-memory cache, so a choice both lasts and takes effect at once.
 */
using System;
using System.Runtime.CompilerServices;
using System.Data;
using System.IO;
using System.Configuration;

using SYMETRO.Entities;
using SYMETRO.Utilities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Has only static members and a private constructor, so no instance can be created outside the
	/// class.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.PublicClass)]
	public sealed class CLPCache : DatabaseCommandCreator
	{
		/// <summary>
		/// Private constructor ensuring there is no public default constructor...
		/// </summary>
		private CLPCache()
		{
			// no op...
		}

		/// <summary>
		/// The INI file sits in the current user's roaming application data folder, so each user
		/// keeps separate default folders; every read and write below opens it afresh through
		/// INIFile.
		/// </summary>
		private static readonly string iniFileName = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SYMETRODotNet.ini");
		private const string INI_FILE_NAME = "SYMETRODotNet.ini";
		/// <summary>
		/// All seven folder keys live under this one section.
		/// </summary>
		private const string INI_SECTION = "CLPProcesses";
		private const string INI_KEY_DEFAULT_SCHOOL_PLAN_EXPORT_DIRECTORY = "DefaultSchoolPlanExportDirectory";
		private const string INI_KEY_DEFAULT_POS_REQUIREMENT_EXPORT_DIRECTORY = "DefaultPoSRequirementExportDirectory";
		private const string INI_KEY_DEFAULT_LEARNING_OBJECTIVE_EXPORT_DIRECTORY = "DefaultLearningObjectiveExportDirectory";
		private const string INI_KEY_DEFAULT_STUDY_TOPIC_EXPORT_DIRECTORY = "DefaultStudyTopicExportDirectory";
		private const string INI_KEY_DEFAULT_POS_REQUIREMENT_IMPORT_DIRECTORY = "DefaultPoSRequirementImportDirectory";
		private const string INI_KEY_DEFAULT_LEARNING_OBJECTIVE_IMPORT_DIRECTORY = "DefaultLearningObjectiveImportDirectory";
		private const string INI_KEY_DEFAULT_STUDY_TOPIC_IMPORT_DIRECTORY = "DefaultStudyTopicImportDirectory";

		// no GUI to allow the following configuration value to be set...
		private const string APP_KEY_ALWAYS_ALLOW_EDIT_SUBJECT_CODES = "AlwaysAllowEditSubjectCodes";
		/// <summary>
		/// Only this value, compared ignoring case, turns subject-code editing on; see Populate.
		/// </summary>
		private const string APP_VALUE_ALWAYS_ALLOW_EDIT_SUBJECT_CODES = "4854FCBE-7883-4A6D-B64E-3557A7075DC6";

		/// <summary>
		/// Populate the cache level data...
		///
		/// Performed in this format so that we can easily switch the call in a remote scenario
		/// to a single service call...
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining), DatabaseCommand("symetro.clp_pix_CLPCache_Populate")]
		public static void Populate()
		{
			// These two calls happen on every call to Populate, whatever the check below decides.
			LookupCache.Populate();
			DocManagementCache.Populate();

			// The stored procedure, INI reads and setting lookup run only while this flag is
			// false.
			if(!SYMETRO.Entities.CLPCache.Initialised)
			{
				// The static overload is given this type explicitly since there is no instance to
				// take it from.
				IDbCommand command = createDatabaseCommandFromAttribute(typeof(CLPCache));
				command.CommandType	= CommandType.StoredProcedure;
				// The current user's person ID is sent with the request.
				addCommandParameter(command, "@person_id", Cache.CurrentUser.PersonID);

				DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(command);

				// The entity cache builds its collections from the returned data set.
				SYMETRO.Entities.CLPCache.Populate(dataSet);

				// Each of the seven keys is read separately and stored in the entity cache exactly
				// as INIFile.Read returns it.
				INIFile file = new INIFile(iniFileName);
				SYMETRO.Entities.CLPCache.DefaultSchoolPlanExportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_SCHOOL_PLAN_EXPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultPoSRequirementExportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_POS_REQUIREMENT_EXPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultLearningObjectiveExportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_LEARNING_OBJECTIVE_EXPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultStudyTopicExportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_STUDY_TOPIC_EXPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultPoSRequirementImportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_POS_REQUIREMENT_IMPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultLearningObjectiveImportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_LEARNING_OBJECTIVE_IMPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultStudyTopicImportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_STUDY_TOPIC_IMPORT_DIRECTORY);

				// Read from the application's appSettings; a missing key yields null.
				string alwaysAllowEditSubjectCodes = System.Configuration.ConfigurationManager.AppSettings[APP_KEY_ALWAYS_ALLOW_EDIT_SUBJECT_CODES];
				// String.Compare with ignoreCase true returns 0 only for an equal string, so a
				// missing key (null sorts before any string) or any other value leaves the flag
				// false, while the same value in other letter case turns it on.
				SYMETRO.Entities.CLPCache.AlwaysAllowEditSubjectCodes = (String.Compare(alwaysAllowEditSubjectCodes, APP_VALUE_ALWAYS_ALLOW_EDIT_SUBJECT_CODES, true) == 0);
			}
		}

		/// <summary>
		/// Each setter writes the value to the INI file first and only then updates the in-memory
		/// cache, so if the write throws the cache keeps its old folder.
		/// </summary>
		public static void SetDefaultSchoolPlanExportDirectory(string value)
		{
			INIFile file = new INIFile(iniFileName);
			file.Write(INI_SECTION, INI_KEY_DEFAULT_SCHOOL_PLAN_EXPORT_DIRECTORY, value);
			SYMETRO.Entities.CLPCache.DefaultSchoolPlanExportDirectory = value;
		}

		public static void SetDefaultPoSRequirementExportDirectory(string value)
		{
			INIFile file = new INIFile(iniFileName);
			file.Write(INI_SECTION, INI_KEY_DEFAULT_POS_REQUIREMENT_EXPORT_DIRECTORY, value);
			SYMETRO.Entities.CLPCache.DefaultPoSRequirementExportDirectory = value;
		}

		public static void SetDefaultLearningObjectiveExportDirectory(string value)
		{
			INIFile file = new INIFile(iniFileName);
			file.Write(INI_SECTION, INI_KEY_DEFAULT_LEARNING_OBJECTIVE_EXPORT_DIRECTORY, value);
			SYMETRO.Entities.CLPCache.DefaultLearningObjectiveExportDirectory = value;
		}

		public static void SetDefaultStudyTopicExportDirectory(string value)
		{
			INIFile file = new INIFile(iniFileName);
			file.Write(INI_SECTION, INI_KEY_DEFAULT_STUDY_TOPIC_EXPORT_DIRECTORY, value);
			SYMETRO.Entities.CLPCache.DefaultStudyTopicExportDirectory = value;
		}

		/// <summary>
		/// Import folders are set the same way as export folders, each under its own key in the
		/// same section.
		/// </summary>
		public static void SetDefaultPoSRequirementImportDirectory(string value)
		{
			INIFile file = new INIFile(iniFileName);
			file.Write(INI_SECTION, INI_KEY_DEFAULT_POS_REQUIREMENT_IMPORT_DIRECTORY, value);
			SYMETRO.Entities.CLPCache.DefaultPoSRequirementImportDirectory = value;
		}

		public static void SetDefaultLearningObjectiveImportDirectory(string value)
		{
			INIFile file = new INIFile(iniFileName);
			file.Write(INI_SECTION, INI_KEY_DEFAULT_LEARNING_OBJECTIVE_IMPORT_DIRECTORY, value);
			SYMETRO.Entities.CLPCache.DefaultLearningObjectiveImportDirectory = value;
		}

		public static void SetDefaultStudyTopicImportDirectory(string value)
		{
			INIFile file = new INIFile(iniFileName);
			file.Write(INI_SECTION, INI_KEY_DEFAULT_STUDY_TOPIC_IMPORT_DIRECTORY, value);
			SYMETRO.Entities.CLPCache.DefaultStudyTopicImportDirectory = value;
		}

		// Members the processes reach through this class; each hands on to SYMETRO.Entities.CLPCache.
		public static string UnknownText { get { return SYMETRO.Entities.CLPCache.UnknownText; } }
		public static string AnyText { get { return SYMETRO.Entities.CLPCache.AnyText; } }
		public static CLPAcademicYears AcademicYears { get { return SYMETRO.Entities.CLPCache.AcademicYears; } }
		public static CLPAcademicYear AcademicYearAny { get { return SYMETRO.Entities.CLPCache.AcademicYearAny; } }
		public static CLPActive ActiveAny { get { return SYMETRO.Entities.CLPCache.ActiveAny; } }
		public static CLPActive ActiveTrue { get { return SYMETRO.Entities.CLPCache.ActiveTrue; } }
		public static CLPActive ActiveFalse { get { return SYMETRO.Entities.CLPCache.ActiveFalse; } }
		public static CLPSubjectSummarys Subjects { get { return SYMETRO.Entities.CLPCache.Subjects; } }
		public static CLPSubjectSummary SubjectAny { get { return SYMETRO.Entities.CLPCache.SubjectAny; } }
		public static CLPNCYears NCYears { get { return SYMETRO.Entities.CLPCache.NCYears; } }
		public static CLPNCYear NCYearAny { get { return SYMETRO.Entities.CLPCache.NCYearAny; } }
		public static CLPPlanningCohortSummarys PlanningCohorts { get { return SYMETRO.Entities.CLPCache.PlanningCohorts; } }
		public static CLPPlanningCohortSummary PlanningCohortAny { get { return SYMETRO.Entities.CLPCache.PlanningCohortAny; } }
		public static CLPTeachingStrategys TeachingStrategys { get { return SYMETRO.Entities.CLPCache.TeachingStrategys; } }
		public static CLPStrategyHeadings StrategyHeadings { get { return SYMETRO.Entities.CLPCache.StrategyHeadings; } }
		public static CLPLearningObjectives LearningObjectives { get { return SYMETRO.Entities.CLPCache.LearningObjectives; } }
		public static CLPSchoolPlanStatuses SchoolPlanStatuses { get { return SYMETRO.Entities.CLPCache.SchoolPlanStatuses; } }
		/// <summary>
		/// Five of the seven folder defaults are exposed here; the PoS requirement folders are read
		/// through SYMETRO.Entities.CLPCache.
		/// </summary>
		public static string DefaultSchoolPlanExportDirectory { get { return SYMETRO.Entities.CLPCache.DefaultSchoolPlanExportDirectory; } }
		public static string DefaultLearningObjectiveExportDirectory { get { return SYMETRO.Entities.CLPCache.DefaultLearningObjectiveExportDirectory; } }
		public static string DefaultStudyTopicExportDirectory { get { return SYMETRO.Entities.CLPCache.DefaultStudyTopicExportDirectory; } }
		public static string DefaultLearningObjectiveImportDirectory { get { return SYMETRO.Entities.CLPCache.DefaultLearningObjectiveImportDirectory; } }
		public static string DefaultStudyTopicImportDirectory { get { return SYMETRO.Entities.CLPCache.DefaultStudyTopicImportDirectory; } }
		public static DateTime DefaultReferenceDate { get { return SYMETRO.Entities.CLPCache.DefaultReferenceDate; } }
		/// <summary>
		/// This property and the one below write straight into the entity cache and are not saved
		/// to the INI file, unlike the folder setters above.
		/// </summary>
		public static DateTime LastChosenReferenceDate { get { return SYMETRO.Entities.CLPCache.LastChosenReferenceDate; } set { SYMETRO.Entities.CLPCache.LastChosenReferenceDate = value; } }
		public static bool ReferenceDatePromptRequired { get { return SYMETRO.Entities.CLPCache.ReferenceDatePromptRequired; } set { SYMETRO.Entities.CLPCache.ReferenceDatePromptRequired = value; } }
		public static bool InEmployeeTable { get { return SYMETRO.Entities.CLPCache.InEmployeeTable; } }
		public static CLPEmployeeSummary LoggedOnUser { get { return SYMETRO.Entities.CLPCache.LoggedOnUser; } }
		/// <summary>
		/// What these lookups return for an unknown code is decided by the entity cache.
		/// </summary>
		public static CLPSubjectSummary FindSubjectByCode(string code) { return SYMETRO.Entities.CLPCache.FindSubjectByCode(code); }
		public static CLPNCYear FindNCYearByCode(string code) { return SYMETRO.Entities.CLPCache.FindNCYearByCode(code); }
		public static CLPTeachingStrategyType FindTeachingStrategyTypeByCode(string code) { return SYMETRO.Entities.CLPCache.FindTeachingStrategyTypeByCode(code); }
		public static DocumentType FindDocumentTypeByCode(string code) { return SYMETRO.Entities.CLPCache.FindDocumentTypeByCode(code); }
		public static CLPLearningStyle FindLearningStyleByCode(string code) { return SYMETRO.Entities.CLPCache.FindLearningStyleByCode(code); }
		/// <summary>
		/// These let a process reload parts of the entity cache from its own query results without
		/// going through Populate.
		/// </summary>
		public static void PopulateSubjects(DataTable subjects, DataRelation subjectNCYears) { SYMETRO.Entities.CLPCache.PopulateSubjects(subjects, subjectNCYears); }
		public static void PopulateLOs(DataTable teachingStrategies, DataRelation teachingStrategyNCYears, DataTable strategyHeadings, DataTable learningObjectives) { SYMETRO.Entities.CLPCache.PopulateLOs(teachingStrategies, teachingStrategyNCYears, strategyHeadings, learningObjectives); }
		public static void PopulateLearningStyles(DataTable learningStyles) { SYMETRO.Entities.CLPCache.PopulateLearningStyles(learningStyles); }
	}
}
