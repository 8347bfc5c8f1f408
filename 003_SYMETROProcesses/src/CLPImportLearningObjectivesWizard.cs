using System;
using System.IO;
using System.Collections;
using System.Data;
using System.ComponentModel;
using System.Xml;
using SYMETRO.Entities;
using DatabaseCommandCreator;
using CacheModelListener;

namespace SYMETRO.Processes
{
	/// <summary>
	/// CLPImportLearningObjectivesWizard.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.CurriculumPlanning)]
	public sealed class CLPImportLearningObjectivesWizard : AbstractProcess
	{
		private const int TABLE_SUBJECTS = 0;
		private const int TABLE_SUBJECT_NCYEAR_LINKS = 1;
		private const int TABLE_TEACHING_STRATEGIES = 2;
		private const int TABLE_TEACHING_STRATEGY_NCYEAR_LINKS = 3;
		private const int TABLE_STRATEGY_HEADINGS = 4;
		private const int TABLE_LEARNING_OBJECTIVES = 5;
		private const int TABLE_COUNT = 6;

		/// <summary>
		/// Registers the two duplicate-record exception types so the database layer can raise them,
		/// and Save catches exactly these two.
		/// </summary>
		static CLPImportLearningObjectivesWizard()
		{
			// load the exceptions
			SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateCode));
			SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateTitle));
		}
		/// <summary>
		/// CLPImportLearningObjectivesWizard constructor.
		/// </summary>
		public CLPImportLearningObjectivesWizard()
		{
			// populate the cache with the needed object
			CLPCache.Populate();
		}
		#region Exceptions
		/// <summary>
		/// Load errors are reported through this delegate rather than thrown; with no handler
		/// attached the error is dropped and LoadImportFile just returns false.
		/// </summary>
		public LearningObjectiveLoadExceptionDelegate LearningObjectiveLoadException;
		private void onLearningObjectiveLoadException(SystemException caught)
		{
			if (LearningObjectiveLoadException != null)
			{
				LearningObjectiveLoadException(caught);
			}
		}

		/// <summary>
		/// Format errors go through this delegate; with no handler attached CheckImportFileFormat
		/// just returns false.
		/// </summary>
		public LearningObjectiveFormatExceptionDelegate LearningObjectiveFormatException;
		private void onLearningObjectiveFormatException(SystemException caught)
		{
			if (LearningObjectiveFormatException != null)
			{
				LearningObjectiveFormatException(caught);
			}
		}

		/// <summary>
		/// Only duplicate code or title failures during Save reach this delegate; other database
		/// errors propagate to the caller.
		/// </summary>
		public LearningObjectiveSaveExceptionDelegate LearningObjectiveSaveException;
		private void onLearningObjectiveSaveException(SYMETRO.Entities.DatabaseException caught)
		{
			if (LearningObjectiveSaveException != null)
			{
				LearningObjectiveSaveException(caught);
			}
		}
		#endregion
		#region Import
		private System.Xml.XmlDocument document;

		// stores the import subjects
		private CLPSubjectSummarys importedSubjects;
		// stores the import ncyears
		private CLPNCYears importedNCYears;
		// stores the import teaching strategy types
		private CLPTeachingStrategyTypes importedTeachingStrategyTypes;
		// stores the import teaching strategys
		private CLPTeachingStrategys importedTeachingStrategys;


		public CLPSubjectSummary[] NewSubjects
		{
			get
			{
				return this.newSubjects;
			}
		}
		public CLPSubjectPair[] PossibleMatchSubjectPairs
		{
			get
			{
				return this.possibleMatchSubjectPairs;
			}
		}
		public CLPSubjectSummary[] ExistingSubjects
		{
			get
			{
				return this.existingSubjects;
			}
		}

		public bool CreateNewSubjects
		{
			get
			{
				return this.createNewSubjects;
			}
			set
			{
				this.createNewSubjects = value;
			}
		}

		public CLPSubjectPair[] ConfirmedMatchSubjectPairs
		{
			get
			{
				return this.confirmedMatchSubjectPairs;
			}
			set
			{
				this.confirmedMatchSubjectPairs = value;
			}
		}
		public CLPSubjectPair[] RejectedMatchSubjectPairs
		{
			get
			{
				return this.rejectedMatchSubjectPairs;
			}
			set
			{
				this.rejectedMatchSubjectPairs = value;
			}
		}


		public CLPNCYear[] NonExistingNCYears
		{
			get
			{
				return this.nonExistingNCYears;
			}
		}
		public CLPNCYearPair[] PossibleMatchNCYearPairs
		{
			get
			{
				return this.possibleMatchNCYearPairs;
			}
		}
		public CLPNCYear[] ExistingNCYears
		{
			get
			{
				return this.existingNCYears;
			}
		}

		public CLPNCYearPair[] ConfirmedMatchNCYearPairs
		{
			get
			{
				return this.confirmedMatchNCYearPairs;
			}
			set
			{
				this.confirmedMatchNCYearPairs = value;
			}
		}
		public CLPNCYearPair[] RejectedMatchNCYearPairs
		{
			get
			{
				return this.rejectedMatchNCYearPairs;
			}
			set
			{
				this.rejectedMatchNCYearPairs = value;
			}
		}


		public CLPTeachingStrategyType[] NonExistingTeachingStrategyTypes
		{
			get
			{
				return this.nonExistingTeachingStrategyTypes;
			}
		}
		public CLPTeachingStrategyTypePair[] PossibleMatchTeachingStrategyTypePairs
		{
			get
			{
				return this.possibleMatchTeachingStrategyTypePairs;
			}
		}
		public CLPTeachingStrategyType[] ExistingTeachingStrategyTypes
		{
			get
			{
				return this.existingTeachingStrategyTypes;
			}
		}

		public CLPTeachingStrategyTypePair[] ConfirmedMatchTeachingStrategyTypePairs
		{
			get
			{
				return this.confirmedMatchTeachingStrategyTypePairs;
			}
			set
			{
				this.confirmedMatchTeachingStrategyTypePairs = value;
			}
		}
		public CLPTeachingStrategyTypePair[] RejectedMatchTeachingStrategyTypePairs
		{
			get
			{
				return this.rejectedMatchTeachingStrategyTypePairs;
			}
			set
			{
				this.rejectedMatchTeachingStrategyTypePairs = value;
			}
		}


		public CLPTeachingStrategy[] RejectedTeachingStrategys
		{
			get
			{
				return this.rejectedTeachingStrategys;
			}
		}
		public CLPTeachingStrategy[] ParentChangeTeachingStrategys
		{
			get
			{
				return this.parentChangeTeachingStrategys;
			}
		}
		public CLPTeachingStrategy[] PossibleTeachingStrategys
		{
			get
			{
				return this.possibleTeachingStrategys;
			}
		}


		public CLPStrategyHeading[] DeleteStrategyHeadings
		{
			get
			{
				return this.deleteStrategyHeadings;
			}
		}
		public CLPLearningObjective[] DeleteLearningObjectives
		{
			get
			{
				return this.deleteLearningObjectives;
			}
		}

		public string DefaultFileName()
		{
			// Builds the pattern "*.xml", prefixed with the default import directory when one is
			// set, e.g. a directory "C:\Imports" gives "C:\Imports\*.xml".
			string filename = '*' + "." + "xml";

			if ((CLPCache.DefaultLearningObjectiveImportDirectory != null) &&
				(CLPCache.DefaultLearningObjectiveImportDirectory != string.Empty))
			{
				filename = Path.Combine(CLPCache.DefaultLearningObjectiveImportDirectory, filename);
			}
			return filename;
		}

		/// <summary>
		/// First step of the import. The later steps use the document loaded here, so
		/// ProcessImportFile must not run unless this returned true.
		/// </summary>
		public bool LoadImportFile(string fileName)
		{
			bool result = false;

			try
			{
				document = new XmlDocument();
				// With no resolver, external DTDs and entities named in the file are not fetched
				// while loading.
				document.XmlResolver = null;
				document.Load(fileName);
				result = true;
			}
			catch (SystemException caught)
			{
				onLearningObjectiveLoadException(caught);
			}

			return result;
		}
		/// <summary>
		/// Checks the root element name and namespace before schema validation, so a file of some
		/// other kind fails with "File type failure." instead of a validation error.
		/// </summary>
		public bool CheckImportFileFormat()
		{
			bool result = false;

			try
			{
				// check that the xml file conforms to the schema
				if ((document.DocumentElement.Name != "CLPLearningObjectivesRoot") ||
					(document.DocumentElement.NamespaceURI != "http://www.curriculum.example/CLPLO"))
				{
					throw new XmlException("File type failure.");
				}

				// validate the file
				if (!CLPUtilities.XML.ValidateXMLDocument(document))
				{
					throw new XmlException("Schema validation failure.");
				}
				result = true;
			}
			catch (SystemException caught)
			{
				onLearningObjectiveFormatException(caught);
			}

			return result;
		}
		/// <summary>
		/// Requires a successful LoadImportFile and CheckImportFileFormat, because a null document
		/// throws here. The Check methods that follow read the collections built here.
		/// </summary>
		public void ProcessImportFile()
		{
			XmlElement root = document.DocumentElement;

			// create the import arrays
			this.importedSubjects = new CLPSubjectSummarys(root);
			this.importedNCYears = new CLPNCYears(root);
			this.importedTeachingStrategyTypes = new CLPTeachingStrategyTypes(root);
			// the ordering is important
			// add the other aata to the objectives 
			this.importedTeachingStrategys = new CLPTeachingStrategys(root, importedSubjects, importedNCYears, importedTeachingStrategyTypes);
		}

		// for each of the imported elements check if they already exists
		// as the result one or more of the following lists would be empty
		#region Subjects
		private CLPSubjectSummary[] newSubjects = null;
		private CLPSubjectPair[] possibleMatchSubjectPairs = null;
		private CLPSubjectSummary[] existingSubjects = null;

		private bool createNewSubjects = false;

		private CLPSubjectPair[] confirmedMatchSubjectPairs = null;
		private CLPSubjectPair[] rejectedMatchSubjectPairs = null;

		/// <summary>
		/// Sorts each imported subject into one of three lists: no subject with that code (new),
		/// same code but a different title (possible match for the user to confirm or reject), or
		/// same code and title (existing). It also clears earlier user choices, so it must run
		/// before the user confirms or rejects matches.
		/// </summary>
		public void CheckExistingSubjects()
		{
			ArrayList nonExistingSubjectsArray = new ArrayList();
			ArrayList possibleMatchSubjectPairsArray = new ArrayList();
			ArrayList existingSubjectsArray = new ArrayList();

			// for each imported subject search for an existing
			foreach (CLPSubjectSummary importedSubject in this.importedSubjects)
			{
				// check if the example is there
				CLPSubjectSummary existing = CLPCache.FindSubjectByCode(importedSubject.Code);
				if (existing == null)
				{
					nonExistingSubjectsArray.Add(importedSubject);
				}
				else
				{
					// set any relationships so that it gets used
					importedSubject.SubjectCodeIDAttribute.Value = existing.SubjectCodeIDAttribute.Value;

					// the codes matched
					if (string.Compare(existing.Title, importedSubject.Title, true) != 0)
					{
						// possible match
						possibleMatchSubjectPairsArray.Add(new CLPSubjectPair(importedSubject, existing));
					}
					else
					{
						// they exist
						existingSubjectsArray.Add(importedSubject);
					}
				}
			}

			this.newSubjects = (CLPSubjectSummary[])nonExistingSubjectsArray.ToArray(typeof(CLPSubjectSummary));
			this.possibleMatchSubjectPairs = (CLPSubjectPair[])possibleMatchSubjectPairsArray.ToArray(typeof(CLPSubjectPair));
			this.existingSubjects = (CLPSubjectSummary[])existingSubjectsArray.ToArray(typeof(CLPSubjectSummary));

			// Each check starts with no new subjects allowed and no matches confirmed or rejected,
			// so choices from an earlier run do not carry over.
			this.createNewSubjects = false;
			this.confirmedMatchSubjectPairs = new CLPSubjectPair[0];
			this.rejectedMatchSubjectPairs = new CLPSubjectPair[0];
		}

		#endregion
		#region NCYears
		private CLPNCYear[] nonExistingNCYears = null;
		private CLPNCYearPair[] possibleMatchNCYearPairs = null;
		private CLPNCYear[] existingNCYears = null;

		private CLPNCYearPair[] confirmedMatchNCYearPairs = null;
		private CLPNCYearPair[] rejectedMatchNCYearPairs = null;

		/// <summary>
		/// Same three-way split as for subjects, keyed on code and compared on description,
		/// ignoring case.
		/// </summary>
		public void CheckExistingNCYears()
		{
			ArrayList nonExistingNCYearsArray = new ArrayList();
			ArrayList possibleMatchNCYearPairsArray = new ArrayList();
			ArrayList existingNCYearsArray = new ArrayList();

			// for each imported ncyear search for an existing
			foreach (CLPNCYear importedNCYear in this.importedNCYears)
			{
				// check if the example is there
				CLPNCYear existing = CLPCache.FindNCYearByCode(importedNCYear.Code);
				if (existing == null)
				{
					nonExistingNCYearsArray.Add(importedNCYear);
				}
				else
				{
					// set any relationships so that it gets used
					importedNCYear.NCYearIDAttribute.Value = existing.NCYearIDAttribute.Value;

					// the codes matched
					if (string.Compare(existing.Description, importedNCYear.Description, true) != 0)
					{
						// possible match
						possibleMatchNCYearPairsArray.Add(new CLPNCYearPair(importedNCYear, existing));
					}
					else
					{
						// they exist
						existingNCYearsArray.Add(importedNCYear);
					}
				}
			}

			this.nonExistingNCYears = (CLPNCYear[])nonExistingNCYearsArray.ToArray(typeof(CLPNCYear));
			this.possibleMatchNCYearPairs = (CLPNCYearPair[])possibleMatchNCYearPairsArray.ToArray(typeof(CLPNCYearPair));
			this.existingNCYears = (CLPNCYear[])existingNCYearsArray.ToArray(typeof(CLPNCYear));

			this.confirmedMatchNCYearPairs = new CLPNCYearPair[0];
			this.rejectedMatchNCYearPairs = new CLPNCYearPair[0];
		}

		#endregion
		#region TeachingStrategyTypes
		private CLPTeachingStrategyType[] nonExistingTeachingStrategyTypes = null;
		private CLPTeachingStrategyTypePair[] possibleMatchTeachingStrategyTypePairs = null;
		private CLPTeachingStrategyType[] existingTeachingStrategyTypes = null;

		private CLPTeachingStrategyTypePair[] confirmedMatchTeachingStrategyTypePairs = null;
		private CLPTeachingStrategyTypePair[] rejectedMatchTeachingStrategyTypePairs = null;

		/// <summary>
		/// Same three-way split as for subjects, applied to teaching strategy types.
		/// </summary>
		public void CheckExistingTeachingStrategyTypes()
		{
			ArrayList nonExistingTeachingStrategyTypesArray = new ArrayList();
			ArrayList possibleMatchTeachingStrategyTypePairsArray = new ArrayList();
			ArrayList existingTeachingStrategyTypesArray = new ArrayList();

			// for each imported teachingstrategytype search for an existing
			foreach (CLPTeachingStrategyType importedTeachingStrategyType in this.importedTeachingStrategyTypes)
			{
				// check if the example is there
				CLPTeachingStrategyType existing = CLPCache.FindTeachingStrategyTypeByCode(importedTeachingStrategyType.Code);
				if (existing == null)
				{
					nonExistingTeachingStrategyTypesArray.Add(importedTeachingStrategyType);
				}
				else
				{
					// set any relationships so that it gets used
					importedTeachingStrategyType.TeachingStrategyTypeIDAttribute.Value = existing.TeachingStrategyTypeIDAttribute.Value;

					// the codes matched
					if (string.Compare(existing.Description, importedTeachingStrategyType.Description, true) != 0)
					{
						// possible match
						possibleMatchTeachingStrategyTypePairsArray.Add(new CLPTeachingStrategyTypePair(importedTeachingStrategyType, existing));
					}
					else
					{
						// they exist
						existingTeachingStrategyTypesArray.Add(importedTeachingStrategyType);
					}
				}
			}

			this.nonExistingTeachingStrategyTypes = (CLPTeachingStrategyType[])nonExistingTeachingStrategyTypesArray.ToArray(typeof(CLPTeachingStrategyType));
			this.possibleMatchTeachingStrategyTypePairs = (CLPTeachingStrategyTypePair[])possibleMatchTeachingStrategyTypePairsArray.ToArray(typeof(CLPTeachingStrategyTypePair));
			this.existingTeachingStrategyTypes = (CLPTeachingStrategyType[])existingTeachingStrategyTypesArray.ToArray(typeof(CLPTeachingStrategyType));

			this.confirmedMatchTeachingStrategyTypePairs = new CLPTeachingStrategyTypePair[0];
			this.rejectedMatchTeachingStrategyTypePairs = new CLPTeachingStrategyTypePair[0];
		}

		#endregion
		#region TeachingStrategys
		private CLPTeachingStrategy[] rejectedTeachingStrategys = null;
		private CLPTeachingStrategy[] parentChangeTeachingStrategys = null;
		private CLPTeachingStrategy[] possibleTeachingStrategys = null;

		private CLPStrategyHeading[] deleteStrategyHeadings = null;
		private CLPLearningObjective[] deleteLearningObjectives = null;

		/// <summary>
		/// Must run after the user has set CreateNewSubjects and the rejected match pairs, and
		/// after all three CheckExisting methods. Otherwise the lists read here are still null and
		/// the loops throw. It splits imported strategies into rejected, parent-change and
		/// possible, and collects the headings and objectives that must be deleted.
		/// </summary>
		public void CheckExistingTeachingStrategies()
		{
			// create a list of subject codes that should not be current
			StringDictionary2 invalidSubjectCodes = new StringDictionary2();

			// New subjects only block strategies when the user chose not to create them. Year
			// groups and strategy types that don't exist always block, because nothing here can
			// create them.
			if (!this.createNewSubjects)
			{
				// these subjects need to be removed
				foreach (CLPSubjectSummary theSubject in this.newSubjects)
				{
					invalidSubjectCodes.Add(theSubject.Code, null);
				}
			}
			foreach (CLPSubjectPair theSubjectPair in this.rejectedMatchSubjectPairs)
			{
				invalidSubjectCodes.Add(theSubjectPair.ImportedSubject.Code, null);
			}

			// create a list of ncyear codes that should not be current
			StringDictionary2 invalidNCYearCodes = new StringDictionary2();
			foreach (CLPNCYear theNCYear in this.nonExistingNCYears)
			{
				invalidNCYearCodes.Add(theNCYear.Code, null);
			}
			foreach (CLPNCYearPair theNCYearPair in this.rejectedMatchNCYearPairs)
			{
				invalidNCYearCodes.Add(theNCYearPair.ImportedNCYear.Code, null);
			}

			// create a list of teachingstrategytype codes that should not be current
			StringDictionary2 invalidTeachingStrategyTypeCodes = new StringDictionary2();
			foreach (CLPTeachingStrategyType theTeachingStrategyType in this.nonExistingTeachingStrategyTypes)
			{
				invalidTeachingStrategyTypeCodes.Add(theTeachingStrategyType.Code, null);
			}
			foreach (CLPTeachingStrategyTypePair theTeachingStrategyTypePair in this.rejectedMatchTeachingStrategyTypePairs)
			{
				invalidTeachingStrategyTypeCodes.Add(theTeachingStrategyTypePair.ImportedTeachingStrategyType.Code, null);
			}

			ArrayList removeTeachingStrategysArray = new ArrayList();
			ArrayList parentChangeTeachingStrategysArray = new ArrayList();
			ArrayList possibleTeachingStrategysArray = new ArrayList();

			// go through the imported teachingstrategys
			foreach (CLPTeachingStrategy importedTeachingStrategy in this.importedTeachingStrategys)
			{
				// check if any of these strategys refer to invalid subject, ncyears or teachingstrategytype and remove if so
				if (invalidSubjectCodes.ContainsKeysAny(importedTeachingStrategy.SubjectCodes) ||
					invalidNCYearCodes.ContainsKeysAny(importedTeachingStrategy.NCYearCodes) ||
					invalidTeachingStrategyTypeCodes.ContainsKeysAny(importedTeachingStrategy.TeachingStrategyTypeCodes))
				{
					// invalid teachingstrategy
					removeTeachingStrategysArray.Add(importedTeachingStrategy);
				}
				else
				{
					// valid teachingstrategy
					possibleTeachingStrategysArray.Add(importedTeachingStrategy);

					// set any relationships so that it gets used
					CLPTeachingStrategy existingTeachingStrategy = (CLPTeachingStrategy)CLPCache.TeachingStrategys.ItemByCode(importedTeachingStrategy.Code);
					// A strategy with no matching code keeps its imported ID and is saved as a new
					// record.
					if (existingTeachingStrategy != null)
					{
						// setting the id and status will mean that we either have an insert or update
						importedTeachingStrategy.TeachingStrategyIDAttribute.Value = existingTeachingStrategy.TeachingStrategyIDAttribute.Value;
					}
				}
			}

			// go through the potential teachingstrategys and mark and items that already exist
			ArrayList markedStrategyHeadingsArray = new ArrayList();
			ArrayList markedLearningObjectivesArray = new ArrayList();
			foreach (CLPTeachingStrategy importedTeachingStrategy in possibleTeachingStrategysArray)
			{
				// get all strategy heading and learning objectives
				importedTeachingStrategy.CollectStrategyHeadings(markedStrategyHeadingsArray);
				importedTeachingStrategy.CollectLearningObjectives(markedLearningObjectivesArray);

			}

			// try and match the strategy headings
			foreach (CLPStrategyHeading importedStrategyHeading in markedStrategyHeadingsArray)
			{
				// check if the example is there
				CLPStrategyHeading existingStrategyHeading = (CLPStrategyHeading)CLPCache.StrategyHeadings.ItemByCode(importedStrategyHeading.Code);
				if (existingStrategyHeading != null)
				{
					// setting the id and status will mean that we either have an insert or update
					importedStrategyHeading.StrategyHeadingIDAttribute.Value = existingStrategyHeading.StrategyHeadingIDAttribute.Value;
					// reset the status so that the existing one is updated by default
					importedStrategyHeading.Status = CLPStatusEnum.Unchanged;

					// check the parent is correct so that we can maintain rank
					if (!importedStrategyHeading.SameParent(existingStrategyHeading))
					{
						CLPTeachingStrategy rootTeachingStrategy = importedStrategyHeading.RootTeachingStrategy;

						// remove it from wherever it is in the possible array
						if (possibleTeachingStrategysArray.Contains(rootTeachingStrategy))
						{
							possibleTeachingStrategysArray.Remove(rootTeachingStrategy);
							parentChangeTeachingStrategysArray.Add(rootTeachingStrategy);
						}
					}
				}
			}

			// try and match the learning objectives
			foreach (CLPLearningObjective importedLearningObjective in markedLearningObjectivesArray)
			{
				// check if the example is there
				CLPLearningObjective existingLearningObjective = (CLPLearningObjective)CLPCache.LearningObjectives.ItemByCode(importedLearningObjective.Code);
				if (existingLearningObjective != null)
				{
					// setting the id and status will mean that we either have an insert or update
					importedLearningObjective.LearningObjectiveIDAttribute.Value = existingLearningObjective.LearningObjectiveIDAttribute.Value;
					// reset the status so that the existing one is updated by default
					importedLearningObjective.Status = CLPStatusEnum.Unchanged;

					// check the parent is correct so that we can maintain rank
					if (!importedLearningObjective.SameParent(existingLearningObjective))
					{
						CLPTeachingStrategy rootTeachingStrategy = importedLearningObjective.RootTeachingStrategy;

						// remove it from wherever it is in the possible array
						if (possibleTeachingStrategysArray.Contains(rootTeachingStrategy))
						{
							possibleTeachingStrategysArray.Remove(rootTeachingStrategy);
							parentChangeTeachingStrategysArray.Add(rootTeachingStrategy);
						}
					}
				}
			}
			// clear this use
			markedStrategyHeadingsArray.Clear();
			markedLearningObjectivesArray.Clear();


			ArrayList deleteStrategyHeadingsArray = new ArrayList();
			ArrayList deleteLearningObjectivesArray = new ArrayList();
			// go through the possible teaching strategys 
			foreach (CLPTeachingStrategy importedTeachingStrategy in possibleTeachingStrategysArray)
			{
				// get all strategy headings
				importedTeachingStrategy.CollectStrategyHeadings(markedStrategyHeadingsArray);
				// get the existing teachingstrategy from the database cache
				CLPTeachingStrategy currentTeachingStrategy = (CLPTeachingStrategy)CLPCache.TeachingStrategys.ItemByCode(importedTeachingStrategy.Code);
				if (currentTeachingStrategy != null)
				{
					// the strategy headings
					foreach (CLPStrategyHeading currentStrategyHeading in currentTeachingStrategy.StrategyHeadings)
					{
						// An existing top-level heading whose code is absent from the import is
						// marked for deletion.
						if (!importedTeachingStrategy.StrategyHeadings.ExistsCode(currentStrategyHeading.Code))
						{
							// the current strategyheading is no longer there 
							CLPStrategyHeading removeStrategyHeading = new CLPStrategyHeading(currentStrategyHeading);
							removeStrategyHeading.Status = CLPStatusEnum.Delete;

							// mark it to be deleted
							deleteStrategyHeadingsArray.Add(removeStrategyHeading);
						}
					}
				}
			}


			// go through the strategy headings that are in the database
			foreach (CLPStrategyHeading importedStrategyHeading in markedStrategyHeadingsArray)
			{
				CLPStrategyHeading currentStrategyHeading = (CLPStrategyHeading)CLPCache.StrategyHeadings.ItemByCode(importedStrategyHeading.Code);
				if (currentStrategyHeading != null)
				{
					// strategyheading and their children
					foreach (CLPStrategyHeading currentChildStrategyHeading in currentStrategyHeading.StrategyHeadings)
					{
						if (!importedStrategyHeading.StrategyHeadings.ExistsCode(currentChildStrategyHeading.Code))
						{
							// the current strategyheading is no longer there
							CLPStrategyHeading removeChildStrategyHeading = new CLPStrategyHeading(currentChildStrategyHeading);
							removeChildStrategyHeading.Status = CLPStatusEnum.Delete;

							// mark it to be deleted
							deleteStrategyHeadingsArray.Add(removeChildStrategyHeading);
						}
					}

					// learning objectives
					foreach (CLPLearningObjective currentLearningObjective in currentStrategyHeading.LearningObjectives)
					{
						if (!importedStrategyHeading.LearningObjectives.ExistsCode(currentLearningObjective.Code))
						{
							// the current learningobjective is no longer there
							CLPLearningObjective removeLearningObjective = new CLPLearningObjective(currentLearningObjective);
							removeLearningObjective.Status = CLPStatusEnum.Delete;

							// mark it to be deleted
							deleteLearningObjectivesArray.Add(removeLearningObjective);
						}
					}

				}
			}


			// copy from the array to the array public property
			this.rejectedTeachingStrategys = (CLPTeachingStrategy[])removeTeachingStrategysArray.ToArray(typeof(CLPTeachingStrategy));
			this.parentChangeTeachingStrategys = (CLPTeachingStrategy[])parentChangeTeachingStrategysArray.ToArray(typeof(CLPTeachingStrategy));
			this.possibleTeachingStrategys = (CLPTeachingStrategy[])possibleTeachingStrategysArray.ToArray(typeof(CLPTeachingStrategy));

			this.deleteStrategyHeadings = (CLPStrategyHeading[])deleteStrategyHeadingsArray.ToArray(typeof(CLPStrategyHeading));
			this.deleteLearningObjectives = (CLPLearningObjective[])deleteLearningObjectivesArray.ToArray(typeof(CLPLearningObjective));
		}

		#endregion
		#endregion
		#region Load
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPImportLearningObjectivesWizard_Load")]
		public bool Load()
		{
			// assume failure
			bool result = false;

			if (document != null)
			{
				// Requires a loaded document, and returns false without touching the database
				// otherwise.
				IDbCommand loadCmd = createDatabaseCommandFromAttribute();

				// set the stored-procedure property
				loadCmd.CommandType = CommandType.StoredProcedure;
				DataSet theData = Cache.CurrentDatabase.RetrieveDataSet(loadCmd);

				// create the subjectncyear relationship
				DataRelation subjectNCYearDataRelation = new DataRelation("SubjectNCYearDataRelation", theData.Tables[0].Columns["subject_code_id"], theData.Tables[1].Columns["subject_code_id"]);
				theData.Relations.Add(subjectNCYearDataRelation);
				CLPCache.PopulateSubjects(theData.Tables[0], subjectNCYearDataRelation);

				// create the teachingstrategyncyear relationship
				DataRelation teachingStrategyNCYearDataRelation = new DataRelation("TeachingStrategyNCYearDataRelation", theData.Tables[2].Columns["teaching_strategy_id"], theData.Tables[3].Columns["teaching_strategy_id"]);
				theData.Relations.Add(teachingStrategyNCYearDataRelation);
				// create the teachingstrategy data
				CLPCache.PopulateLOs(theData.Tables[2], teachingStrategyNCYearDataRelation, theData.Tables[4], theData.Tables[5]);

				result = true;
			}

			return result;
		}

		#endregion
		#region Save
		// save any changes
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPImportLearningObjectivesWizard_Save")]
		public bool Save()
		{
			// assume failure
			bool result = false;

			// Entering changes is disabled in read-only mode:
			if ((!this.ReadOnly) && (document != null) && (possibleTeachingStrategys != null) && (possibleTeachingStrategys.Length > 0))
			{
				IDbCommand saveCmd = createDatabaseCommandFromAttribute();
				// set it as a stored-procedure
				saveCmd.CommandType = CommandType.StoredProcedure;

				// add the XML string to represent the database data that is required to be saved
				addCommandParameter(saveCmd, "@subjects_XML", this.subjectsSaveXMLContent);
				addCommandParameter(saveCmd, "@teaching_strategies_XML", this.teachingStrategysSaveXMLContent);
				addCommandParameter(saveCmd, "@ncyears_XML", this.teachingStrategyNCYearsSaveXMLContent);
				addCommandParameter(saveCmd, "@strategy_headings_XML", this.strategyHeadingsSaveXMLContent);
				addCommandParameter(saveCmd, "@learning_objectives_XML", this.learningObjectivesSaveXMLContent);

				try
				{
					using (DatabaseTransaction transaction = new DatabaseTransaction())
					{
						// make the modification
						DataSet theData = Cache.CurrentDatabase.RetrieveDataSet(saveCmd);
						// complete the transaction
						transaction.Commit();

						// create the subjectncyear relationship
						DataRelation subjectNCYearDataRelation = new DataRelation("SubjectNCYearDataRelation", theData.Tables[0].Columns["subject_code_id"], theData.Tables[1].Columns["subject_code_id"]);
						theData.Relations.Add(subjectNCYearDataRelation);
						CLPCache.PopulateSubjects(theData.Tables[0], subjectNCYearDataRelation);

						// create the teachingstrategyncyear relationship
						DataRelation teachingStrategyNCYearDataRelation = new DataRelation("TeachingStrategyNCYearDataRelation", theData.Tables[2].Columns["teaching_strategy_id"], theData.Tables[3].Columns["teaching_strategy_id"]);
						theData.Relations.Add(teachingStrategyNCYearDataRelation);
						// create the teachingstrategy data
						CLPCache.PopulateLOs(theData.Tables[2], teachingStrategyNCYearDataRelation, theData.Tables[4], theData.Tables[5]);

						// db successfully saved
						result = true;
					}
				}
				catch (DatabaseExceptionDuplicateCode databaseExceptionDuplicateCode)
				{
					onLearningObjectiveSaveException(databaseExceptionDuplicateCode);
				}
				catch (DatabaseExceptionDuplicateTitle databaseExceptionDuplicateTitle)
				{
					onLearningObjectiveSaveException(databaseExceptionDuplicateTitle);
				}
			}

			return result;
		}
		private string subjectsSaveXMLContent
		{
			get
			{
				DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

				// for each imported subject if the option is set add to the list to save
				if (createNewSubjects)
				{
					foreach (CLPSubjectSummary subject in this.newSubjects)
					{
						subject.BuildSubjectSaveXML(xmlParameter);
					}
				}
				return xmlParameter.XMLContent(CLPSubjectSummary.GetSaveXMLColumnNames());
			}
		}
		private string teachingStrategysSaveXMLContent
		{
			get
			{
				// to store the XML data
				DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

				foreach (CLPTeachingStrategy theTeachingStrategy in possibleTeachingStrategys)
				{
					theTeachingStrategy.BuildTeachingStrategySaveXML(xmlParameter);
				}
				return xmlParameter.XMLContent(CLPTeachingStrategy.GetSaveXMLColumnNames());
			}
		}
		private string teachingStrategyNCYearsSaveXMLContent
		{
			get
			{
				// to store the XML data
				DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

				foreach (CLPTeachingStrategy theTeachingStrategy in possibleTeachingStrategys)
				{
					theTeachingStrategy.BuildTeachingStrategyNCYearsSaveXML(xmlParameter);
				}
				// Year-group links are keyed by teaching_strategy_id, so each row ties a year
				// group to its strategy.
				return xmlParameter.XMLContent(CLPNCYear.GetIDSaveXMLColumnNames("teaching_strategy_id"));
			}
		}
		private string strategyHeadingsSaveXMLContent
		{
			get
			{
				// to store the XML data
				DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

				foreach (CLPTeachingStrategy theTeachingStrategy in possibleTeachingStrategys)
				{
					theTeachingStrategy.BuildStrategyHeadingsSaveXML(xmlParameter);
				}

				// Deleted headings share the parameter with inserts and updates. The Delete status
				// set during the check tells them apart.
				foreach (CLPStrategyHeading theStrategyHeading in deleteStrategyHeadings)
				{
					theStrategyHeading.BuildStrategyHeadingSaveXML(xmlParameter);
				}

				return xmlParameter.XMLContent(CLPStrategyHeading.GetSaveXMLColumnNames());
			}
		}
		private string learningObjectivesSaveXMLContent
		{
			get
			{
				// to store the XML data
				DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

				foreach (CLPTeachingStrategy theTeachingStrategy in possibleTeachingStrategys)
				{
					theTeachingStrategy.BuildLearningObjectivesSaveXML(xmlParameter);
				}
				// Deleted objectives are appended after the saved ones and are told apart by their
				// Delete status.
				foreach (CLPLearningObjective learningObjective in deleteLearningObjectives)
				{
					learningObjective.BuildLearningObjectiveSaveXML(xmlParameter);
				}
				return xmlParameter.XMLContent(CLPLearningObjective.GetSaveXMLColumnNames());
			}
		}
		#endregion
	}
}
