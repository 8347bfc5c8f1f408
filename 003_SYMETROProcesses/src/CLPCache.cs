using System;
using System.Runtime.CompilerServices;
using System.Data;
using System.IO;
using System.Configuration;

using SYMETRO.Entities;
using SYMETRO.Utilities;

namespace SYMETRO.Processes
{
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
		/// The per-user roaming application data folder holds the import and export defaults, so
		/// each user keeps their own folders.
		/// </summary>
		private static readonly string iniFileName = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SYMETRODotNet.ini");
		private const string INI_FILE_NAME = "SYMETRODotNet.ini";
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
		/// Editing subject codes is only allowed when the app setting equals this value, compared
		/// case-insensitively; a missing setting gives false.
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
			// The general lookup and document caches are filled on every call; the module data
			// below is fetched once, until the entity cache reports it initialised.
			LookupCache.Populate();
			DocManagementCache.Populate();

			if(!SYMETRO.Entities.CLPCache.Initialised)
			{
				IDbCommand command = createDatabaseCommandFromAttribute(typeof(CLPCache));
				command.CommandType	= CommandType.StoredProcedure;
				// Cache contents depend on the current user, so the cache reflects whoever first
				// populated it.
				addCommandParameter(command, "@person_id", Cache.CurrentUser.PersonID);

				DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(command);

				SYMETRO.Entities.CLPCache.Populate(dataSet);

				// The INI file is read once along with the database load; later changes go through
				// the setters below.
				INIFile file = new INIFile(iniFileName);
				SYMETRO.Entities.CLPCache.DefaultSchoolPlanExportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_SCHOOL_PLAN_EXPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultPoSRequirementExportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_POS_REQUIREMENT_EXPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultLearningObjectiveExportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_LEARNING_OBJECTIVE_EXPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultStudyTopicExportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_STUDY_TOPIC_EXPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultPoSRequirementImportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_POS_REQUIREMENT_IMPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultLearningObjectiveImportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_LEARNING_OBJECTIVE_IMPORT_DIRECTORY);
				SYMETRO.Entities.CLPCache.DefaultStudyTopicImportDirectory = file.Read(INI_SECTION, INI_KEY_DEFAULT_STUDY_TOPIC_IMPORT_DIRECTORY);

				string alwaysAllowEditSubjectCodes = System.Configuration.ConfigurationManager.AppSettings[APP_KEY_ALWAYS_ALLOW_EDIT_SUBJECT_CODES];
				SYMETRO.Entities.CLPCache.AlwaysAllowEditSubjectCodes = (String.Compare(alwaysAllowEditSubjectCodes, APP_VALUE_ALWAYS_ALLOW_EDIT_SUBJECT_CODES, true) == 0);
			}
		}

		/// <summary>
		/// Each setter writes the INI file first and then updates the cache, so the stored value
		/// and the cached value stay equal.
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
	}
}
