/*
 * Imports study topics from an XML file in a fixed sequence of steps, each reading fields set by
 * the steps before it. The caller loads and validates the file, then parses it into imported
 * subjects, NC years, document types, learning styles and study topics. Load refreshes the cache
 * from the database and fetches existing topics that share the imported names. The Check methods
 * sort each imported kind into new, same code with a different text, or exact match, and the
 * caller answers through the settable array and flag properties. CheckExistingStudyTopics,
 * CheckMissingTeachingObjectives and CreatePossibleStudyTopics narrow the topics to
 * possibleStudyTopics. Save uploads their documents, then sends everything as XML parameters to
 * one stored procedure inside a transaction.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Collections;
using System.Runtime.CompilerServices;
using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.ExecutableWithoutDataAccess)]
	public sealed class CLPImportStudyTopicsWizard : AbstractProcess
	{
		/// <summary>
		/// Indexes of the result tables returned by the Load and Save procedures. Subjects at 0 and
		/// subject/NC year links at 1 are joined by a DataRelation on subject_code_id before the
		/// cache is repopulated.
		/// </summary>
		private const int TABLE_SUBJECTS = 0;
		private const int TABLE_SUBJECT_NCYEAR_LINKS = 1;
		private const int TABLE_LEARNING_STYLES = 2;
		private const int TABLE_STUDY_TOPICS = 3;
		private const int TABLE_COUNT_LOAD = 4;
		private const int TABLE_COUNT_SAVE = 3;

		/// <summary>
		/// Prefix given to renamed copies in CreatePossibleStudyTopics. ConcatAndTruncate keeps the
		/// result within the name attribute's MaxLength.
		/// </summary>
		private const string COPY_OF_PREFIX = "Copy of ";

		/// <summary>
		/// Error callbacks raised by the on... helpers below. If none is attached, the failure is
		/// dropped and the calling method just returns false.
		/// </summary>
		public StudyTopicLoadExceptionDelegate StudyTopicLoadException;
		public StudyTopicFormatExceptionDelegate StudyTopicFormatException;
		public StudyTopicSaveExceptionDelegate StudyTopicSaveException;

		/// <summary>
		/// Parsed import file. It is null until LoadImportFile runs, and Load and Save do nothing
		/// while it is null.
		/// </summary>
		private XmlDocument document;
		/// <summary>
		/// Built by ProcessImportFile. The first four collections are passed to the CLPStudyTopics
		/// constructor along with importedDocumentBinarys, which uploadDocuments later reads by
		/// document ID.
		/// </summary>
		private CLPSubjectSummarys importedSubjects;
		private CLPNCYears importedNCYears;
		private DocumentTypes importedDocumentTypes;
		private CLPLearningStyles importedLearningStyles;
		private CLPStudyTopics importedStudyTopics;
		private DocumentBinarys importedDocumentBinarys;

		/// <summary>
		/// Existing topics from the Load result, looked up by exact name in
		/// CheckExistingStudyTopics.
		/// </summary>
		private CLPStudyTopicSimples existingStudyTopics;

		/// <summary>
		/// Buckets filled by CheckExistingSubjects: code unknown to the cache, code known but title
		/// differs, or code and title both match.
		/// </summary>
		private CLPSubjectSummary[] newSubjects;
		private CLPSubjectPair[] possibleMatchSubjectPairs;
		private CLPSubjectSummary[] existingSubjects;

		private bool createNewSubjects = false;
		/// <summary>
		/// Set by the caller after CheckExistingSubjects, which resets both to empty arrays.
		/// CheckExistingStudyTopics reads the rejected pairs.
		/// </summary>
		private CLPSubjectPair[] confirmedMatchSubjectPairs;
		private CLPSubjectPair[] rejectedMatchSubjectPairs;

		/// <summary>
		/// NC years have no create flag, so every NC year missing from the cache causes topics that
		/// use it to be rejected.
		/// </summary>
		private CLPNCYear[] nonExistingNCYears;
		private CLPNCYearPair[] possibleMatchNCYearPairs;
		private CLPNCYear[] existingNCYears;

		private CLPNCYearPair[] confirmedMatchNCYearPairs;
		private CLPNCYearPair[] rejectedMatchNCYearPairs;

		/// <summary>
		/// Same classification as NC years. Every unknown document type code rejects the topics
		/// that use it.
		/// </summary>
		private DocumentType[] nonExistingDocumentTypes;
		private DocumentTypePair[] possibleMatchDocumentTypePairs;
		private DocumentType[] existingDocumentTypes;

		private DocumentTypePair[] confirmedMatchDocumentTypePairs;
		private DocumentTypePair[] rejectedMatchDocumentTypePairs;

		/// <summary>
		/// Learning styles follow the subject pattern, with createNewLearningStyles choosing
		/// between creating or rejecting the new ones.
		/// </summary>
		private CLPLearningStyle[] newLearningStyles;
		private CLPLearningStylePair[] possibleMatchLearningStylePairs;
		private CLPLearningStyle[] existingLearningStyles;

		private bool createNewLearningStyles = false;
		private CLPLearningStylePair[] confirmedMatchLearningStylePairs;
		private CLPLearningStylePair[] rejectedMatchLearningStylePairs;

		/// <summary>
		/// Output of CheckExistingStudyTopics. The NoLPs and LPs arrays hold name matches whose
		/// existing topic has zero or at least one lesson plan.
		/// </summary>
		private CLPStudyTopic[] rejectedStudyTopics;
		private CLPStudyTopic[] newStudyTopics;
		private CLPStudyTopic[] possibleMatchStudyTopicsNoLPs;
		private CLPStudyTopic[] possibleMatchStudyTopicsLPs;

		/// <summary>
		/// Caller's decisions for name-matched topics. Topics whose existing match has lesson plans
		/// can only be skipped or copied, not replaced.
		/// </summary>
		private CLPStudyTopic[] skipMatchStudyTopicsNoLPs;
		private CLPStudyTopic[] copyMatchStudyTopicsNoLPs;
		private CLPStudyTopic[] replaceMatchStudyTopicsNoLPs;

		private CLPStudyTopic[] skipMatchStudyTopicsLPs;
		private CLPStudyTopic[] copyMatchStudyTopicsLPs;

		/// <summary>
		/// Output of CheckMissingTeachingObjectives, plus the caller's choice to skip or import
		/// each topic with missing objectives.
		/// </summary>
		private CLPStudyTopic[] missingTOsStudyTopics;
		private CLPStudyTopic[] completeTOsStudyTopics;
		private CLPStudyTopic[] skipMissingTOsStudyTopics;
		private CLPStudyTopic[] importMissingTOsStudyTopics;

		/// <summary>
		/// Final set built by CreatePossibleStudyTopics. Every save XML parameter and the document
		/// upload are driven from it.
		/// </summary>
		private CLPStudyTopic[] possibleStudyTopics;

		/// <summary>
		/// Forwards the caught exception to the subscriber if one is attached, so LoadImportFile
		/// can report the failure and still return false.
		/// </summary>
		private void onStudyTopicLoadException(SystemException caught)
		{
			if (StudyTopicLoadException != null)
				StudyTopicLoadException(caught);
		}

		private void onStudyTopicFormatException(SystemException caught)
		{
			if (StudyTopicFormatException != null)
				StudyTopicFormatException(caught);
		}

		private void onStudyTopicSaveException(DatabaseException caught)
		{
			if (StudyTopicSaveException != null)
				StudyTopicSaveException(caught);
		}

		/// <summary>
		/// Runs once, before the class is first used. It registers the four exception types that
		/// Save catches by type.
		/// </summary>
		static CLPImportStudyTopicsWizard()
		{
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateCode));
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateTitle));
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateName));
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteInUse));
		}

		/// <summary>
		/// Fills CLPCache up front because the Check methods look items up through its
		/// Find...ByCode methods.
		/// </summary>
		public CLPImportStudyTopicsWizard()
		{
			CLPCache.Populate();
		}

		public CLPSubjectSummary[] NewSubjects
		{
			get
			{
				return newSubjects;
			}
		}

		public CLPSubjectPair[] PossibleMatchSubjectPairs
		{
			get
			{
				return possibleMatchSubjectPairs;
			}
		}

		public CLPSubjectSummary[] ExistingSubjects
		{
			get
			{
				return existingSubjects;
			}
		}

		public bool CreateNewSubjects
		{
			set
			{
				createNewSubjects = value;
			}
			get
			{
				return createNewSubjects;
			}
		}

		public CLPSubjectPair[] ConfirmedMatchSubjectPairs
		{
			set
			{
				confirmedMatchSubjectPairs = value;
			}
			get
			{
				return confirmedMatchSubjectPairs;
			}
		}

		public CLPSubjectPair[] RejectedMatchSubjectPairs
		{
			set
			{
				rejectedMatchSubjectPairs = value;
			}
			get
			{
				return rejectedMatchSubjectPairs;
			}
		}

		public CLPNCYear[] NonExistingNCYears
		{
			get
			{
				return nonExistingNCYears;
			}
		}

		public CLPNCYearPair[] PossibleMatchNCYearPairs
		{
			get
			{
				return possibleMatchNCYearPairs;
			}
		}

		public CLPNCYear[] ExistingNCYears
		{
			get
			{
				return existingNCYears;
			}
		}

		public CLPNCYearPair[] ConfirmedMatchNCYearPairs
		{
			set
			{
				confirmedMatchNCYearPairs = value;
			}
			get
			{
				return confirmedMatchNCYearPairs;
			}
		}

		public CLPNCYearPair[] RejectedMatchNCYearPairs
		{
			set
			{
				rejectedMatchNCYearPairs = value;
			}
			get
			{
				return rejectedMatchNCYearPairs;
			}
		}

		public DocumentType[] NonExistingDocumentTypes
		{
			get
			{
				return nonExistingDocumentTypes;
			}
		}

		public DocumentTypePair[] PossibleMatchDocumentTypePairs
		{
			get
			{
				return possibleMatchDocumentTypePairs;
			}
		}

		public DocumentType[] ExistingDocumentTypes
		{
			get
			{
				return existingDocumentTypes;
			}
		}

		public DocumentTypePair[] ConfirmedMatchDocumentTypePairs
		{
			set
			{
				confirmedMatchDocumentTypePairs = value;
			}
			get
			{
				return confirmedMatchDocumentTypePairs;
			}
		}

		public DocumentTypePair[] RejectedMatchDocumentTypePairs
		{
			set
			{
				rejectedMatchDocumentTypePairs = value;
			}
			get
			{
				return rejectedMatchDocumentTypePairs;
			}
		}

		public CLPLearningStyle[] NewLearningStyles
		{
			get
			{
				return newLearningStyles;
			}
		}

		public CLPLearningStylePair[] PossibleMatchLearningStylePairs
		{
			get
			{
				return possibleMatchLearningStylePairs;
			}
		}

		public CLPLearningStyle[] ExistingLearningStyles
		{
			get
			{
				return existingLearningStyles;
			}
		}

		public bool CreateNewLearningStyles
		{
			set
			{
				createNewLearningStyles = value;
			}
			get
			{
				return createNewLearningStyles;
			}
		}

		public CLPLearningStylePair[] ConfirmedMatchLearningStylePairs
		{
			set
			{
				confirmedMatchLearningStylePairs = value;
			}
			get
			{
				return confirmedMatchLearningStylePairs;
			}
		}

		public CLPLearningStylePair[] RejectedMatchLearningStylePairs
		{
			set
			{
				rejectedMatchLearningStylePairs = value;
			}
			get
			{
				return rejectedMatchLearningStylePairs;
			}
		}

		public CLPStudyTopic[] RejectedStudyTopics
		{
			get
			{
				return rejectedStudyTopics;
			}
		}

		public CLPStudyTopic[] NewStudyTopics
		{
			get
			{
				return newStudyTopics;
			}
		}

		public CLPStudyTopic[] PossibleMatchStudyTopicsNoLPs
		{
			get
			{
				return possibleMatchStudyTopicsNoLPs;
			}
		}

		public CLPStudyTopic[] PossibleMatchStudyTopicsLPs
		{
			get
			{
				return possibleMatchStudyTopicsLPs;
			}
		}

		public CLPStudyTopic[] SkipMatchStudyTopicsNoLPs
		{
			set
			{
				skipMatchStudyTopicsNoLPs = value;
			}
			get
			{
				return skipMatchStudyTopicsNoLPs;
			}
		}

		public CLPStudyTopic[] CopyMatchStudyTopicsNoLPs
		{
			set
			{
				copyMatchStudyTopicsNoLPs = value;
			}
			get
			{
				return copyMatchStudyTopicsNoLPs;
			}
		}

		public CLPStudyTopic[] ReplaceMatchStudyTopicsNoLPs
		{
			set
			{
				replaceMatchStudyTopicsNoLPs = value;
			}
			get
			{
				return replaceMatchStudyTopicsNoLPs;
			}
		}

		public CLPStudyTopic[] SkipMatchStudyTopicsLPs
		{
			set
			{
				skipMatchStudyTopicsLPs = value;
			}
			get
			{
				return skipMatchStudyTopicsLPs;
			}
		}

		public CLPStudyTopic[] CopyMatchStudyTopicsLPs
		{
			set
			{
				copyMatchStudyTopicsLPs = value;
			}
			get
			{
				return copyMatchStudyTopicsLPs;
			}
		}

		public CLPStudyTopic[] MissingTOsStudyTopics
		{
			get
			{
				return missingTOsStudyTopics;
			}
		}

		public CLPStudyTopic[] CompleteTOsStudyTopics
		{
			get
			{
				return completeTOsStudyTopics;
			}
		}

		public CLPStudyTopic[] SkipMissingTOsStudyTopics
		{
			set
			{
				skipMissingTOsStudyTopics = value;
			}
			get
			{
				return skipMissingTOsStudyTopics;
			}
		}

		public CLPStudyTopic[] ImportMissingTOsStudyTopics
		{
			set
			{
				importMissingTOsStudyTopics = value;
			}
			get
			{
				return importMissingTOsStudyTopics;
			}
		}

		public CLPStudyTopic[] PossibleStudyTopics
		{
			get
			{
				return possibleStudyTopics;
			}
		}

		/// <summary>
		/// Builds a file filter for the import dialog. For example, with a default directory D it
		/// returns Path.Combine(D, "*.xml"). With a null or empty directory it returns plain
		/// "*.xml".
		/// </summary>
		public string DefaultFileName()
		{
			string result = "*" + "." + "xml";
			if((CLPCache.DefaultStudyTopicImportDirectory != null) &&
				(CLPCache.DefaultStudyTopicImportDirectory != string.Empty))
			{
				result = Path.Combine(CLPCache.DefaultStudyTopicImportDirectory, result);
			}
			return result;
		}

		/// <summary>
		/// Returns true when the file parses as XML. IO, access and parse errors are reported
		/// through StudyTopicLoadException instead of being thrown.
		/// </summary>
		public bool LoadImportFile(string fileName)
		{
			bool result = false;

			// load file into document
			try
			{
				// The field is replaced before Load is called. A failed load therefore leaves an
				// empty document rather than the previous one, and CheckImportFileFormat then
				// reports it through its own catch, because DocumentElement is null.
				document = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched while it is parsed.
				document.XmlResolver = null;
				document.Load(fileName);
				result = true;
			}
			catch(SystemException se)
			{
				// invalid file name, unauthorised access,
				// ... incorrectly formed xml file
				onStudyTopicLoadException(se);
			}

			return result;
		}

		/// <summary>
		/// Checks the root element's name and namespace first, then runs schema validation. Both
		/// failures are thrown as XmlException so that one catch reports them through
		/// StudyTopicFormatException.
		/// </summary>
		public bool CheckImportFileFormat()
		{
			bool result = false;

			try
			{
				if(document.DocumentElement.Name != "CLPStudyTopicsRoot" ||
					document.DocumentElement.NamespaceURI != "http://www.schoolinfo.example/CLPST")
				{
					throw new XmlException("File type failure.");
				}
				if(CLPUtilities.XML.ValidateXMLDocument(document) == false)
				{
					throw new XmlException("Schema validation failure.");
				}
				result = true;
			}
			catch(SystemException se)
			{
				// invalid file type
				// ... invalid xml format
				onStudyTopicFormatException(se);
			}

			return result;
		}

		/// <summary>
		/// The four lookup collections are built before CLPStudyTopics because its constructor
		/// takes them. Exceptions from parsing are not caught here.
		/// </summary>
		public void ProcessImportFile()
		{
			XmlElement xmlRoot = document.DocumentElement;

			importedSubjects = new CLPSubjectSummarys(xmlRoot);
			importedNCYears = new CLPNCYears(xmlRoot);
			importedDocumentTypes = new DocumentTypes();
			CLPXmlSchema.ProcessDocumentTypesFromXML(xmlRoot, importedDocumentTypes);
			importedLearningStyles = new CLPLearningStyles(xmlRoot);
			importedDocumentBinarys = new DocumentBinarys();
			importedStudyTopics = new CLPStudyTopics(xmlRoot, importedSubjects, importedNCYears, importedDocumentTypes, importedLearningStyles, importedDocumentBinarys);
		}

		/// <summary>
		/// Sorts each imported subject by looking its code up in the cache and comparing titles
		/// case-insensitively. For example, imported MA "maths" against cached MA "Maths" counts as
		/// existing, while MA "Mathematics" becomes a possible match pair.
		/// </summary>
		public void CheckExistingSubjects()
		{
			ArrayList arrNewItems = new ArrayList();
			ArrayList arrPossibleMatchPairs = new ArrayList();
			ArrayList arrExistingItems = new ArrayList();

			foreach(CLPSubjectSummary importedItem in importedSubjects)
			{
				CLPSubjectSummary cachedItem = CLPCache.FindSubjectByCode(importedItem.Code);
				if(cachedItem == null)
				{
					arrNewItems.Add(importedItem);
				}
				else
				{
					// The cached ID is copied for both kinds of match, so later steps refer to the
					// existing database row.
					importedItem.SubjectCodeIDAttribute.Value = cachedItem.SubjectCodeIDAttribute.Value;
					if(string.Compare(cachedItem.Title, importedItem.Title, true) != 0)
					{
						arrPossibleMatchPairs.Add(new CLPSubjectPair(importedItem, cachedItem));
					}
					else
					{
						arrExistingItems.Add(importedItem);
					}
				}
			}

			newSubjects = (CLPSubjectSummary[])arrNewItems.ToArray(typeof(CLPSubjectSummary));
			possibleMatchSubjectPairs = (CLPSubjectPair[])arrPossibleMatchPairs.ToArray(typeof(CLPSubjectPair));
			existingSubjects = (CLPSubjectSummary[])arrExistingItems.ToArray(typeof(CLPSubjectSummary));

			// Resetting the choices discards earlier answers, so the caller must set them again
			// after each check. The empty arrays also let CheckExistingStudyTopics loop over them
			// without null checks.
			createNewSubjects = false;

			confirmedMatchSubjectPairs = new CLPSubjectPair[0];
			rejectedMatchSubjectPairs = new CLPSubjectPair[0];
		}

		/// <summary>
		/// Same classification as subjects, keyed by code and comparing descriptions
		/// case-insensitively. There is no flag to create NC years.
		/// </summary>
		public void CheckExistingNCYears()
		{
			ArrayList arrNewItems = new ArrayList();
			ArrayList arrPossibleMatchPairs = new ArrayList();
			ArrayList arrExistingItems = new ArrayList();

			foreach(CLPNCYear importedItem in importedNCYears)
			{
				CLPNCYear cachedItem = CLPCache.FindNCYearByCode(importedItem.Code);
				if(cachedItem == null)
				{
					arrNewItems.Add(importedItem);
				}
				else
				{
					importedItem.NCYearIDAttribute.Value = cachedItem.NCYearIDAttribute.Value;
					if(string.Compare(cachedItem.Description, importedItem.Description, true) != 0)
					{
						arrPossibleMatchPairs.Add(new CLPNCYearPair(importedItem, cachedItem));
					}
					else
					{
						arrExistingItems.Add(importedItem);
					}
				}
			}

			nonExistingNCYears = (CLPNCYear[])arrNewItems.ToArray(typeof(CLPNCYear));
			possibleMatchNCYearPairs = (CLPNCYearPair[])arrPossibleMatchPairs.ToArray(typeof(CLPNCYearPair));
			existingNCYears = (CLPNCYear[])arrExistingItems.ToArray(typeof(CLPNCYear));

			confirmedMatchNCYearPairs = new CLPNCYearPair[0];
			rejectedMatchNCYearPairs = new CLPNCYearPair[0];
		}

		/// <summary>
		/// Same classification for document types. The cached ID is written through IDAttribute.
		/// </summary>
		public void CheckExistingDocumentTypes()
		{
			ArrayList arrNewItems = new ArrayList();
			ArrayList arrPossibleMatchPairs = new ArrayList();
			ArrayList arrExistingItems = new ArrayList();

			foreach(DocumentType importedItem in importedDocumentTypes)
			{
				DocumentType cachedItem = CLPCache.FindDocumentTypeByCode(importedItem.Code);
				if(cachedItem == null)
				{
					arrNewItems.Add(importedItem);
				}
				else
				{
					importedItem.IDAttribute.Value = cachedItem.IDAttribute.Value;
					if(string.Compare(cachedItem.Description, importedItem.Description, true) != 0)
					{
						arrPossibleMatchPairs.Add(new DocumentTypePair(importedItem, cachedItem));
					}
					else
					{
						arrExistingItems.Add(importedItem);
					}
				}
			}

			nonExistingDocumentTypes = (DocumentType[])arrNewItems.ToArray(typeof(DocumentType));
			possibleMatchDocumentTypePairs = (DocumentTypePair[])arrPossibleMatchPairs.ToArray(typeof(DocumentTypePair));
			existingDocumentTypes = (DocumentType[])arrExistingItems.ToArray(typeof(DocumentType));

			confirmedMatchDocumentTypePairs = new DocumentTypePair[0];
			rejectedMatchDocumentTypePairs = new DocumentTypePair[0];
		}

		/// <summary>
		/// Same classification for learning styles. It also resets createNewLearningStyles and the
		/// pair choices.
		/// </summary>
		public void CheckExistingLearningStyles()
		{
			ArrayList arrNewItems = new ArrayList();
			ArrayList arrPossibleMatchPairs = new ArrayList();
			ArrayList arrExistingItems = new ArrayList();

			foreach(CLPLearningStyle importedItem in importedLearningStyles)
			{
				CLPLearningStyle cachedItem = CLPCache.FindLearningStyleByCode(importedItem.Code);
				if(cachedItem == null)
				{
					arrNewItems.Add(importedItem);
				}
				else
				{
					importedItem.LearningStyleIDAttribute.Value = cachedItem.LearningStyleIDAttribute.Value;
					if(string.Compare(cachedItem.Description, importedItem.Description, true) != 0)
					{
						arrPossibleMatchPairs.Add(new CLPLearningStylePair(importedItem, cachedItem));
					}
					else
					{
						arrExistingItems.Add(importedItem);
					}
				}
			}

			newLearningStyles = (CLPLearningStyle[])arrNewItems.ToArray(typeof(CLPLearningStyle));
			possibleMatchLearningStylePairs = (CLPLearningStylePair[])arrPossibleMatchPairs.ToArray(typeof(CLPLearningStylePair));
			existingLearningStyles = (CLPLearningStyle[])arrExistingItems.ToArray(typeof(CLPLearningStyle));

			createNewLearningStyles = false;

			confirmedMatchLearningStylePairs = new CLPLearningStylePair[0];
			rejectedMatchLearningStylePairs = new CLPLearningStylePair[0];
		}

		/// <summary>
		/// Requires Load and all four Check methods to have run, and the rejected pair arrays to be
		/// non-null. Otherwise the loops below meet null arrays.
		/// </summary>
		public void CheckExistingStudyTopics()
		{
			StringDictionary2 rejectedSubjectCodes = new StringDictionary2();
			// Codes of new subjects count as rejected unless the caller chose to create them.
			// Rejected title mismatches are added in both cases.
			if(!createNewSubjects)
			{
				foreach(CLPSubjectSummary importedItem in newSubjects)
				{
					rejectedSubjectCodes.Add(importedItem.Code, null);
				}
			}
			foreach(CLPSubjectPair subjectPair in rejectedMatchSubjectPairs)
			{
				rejectedSubjectCodes.Add(subjectPair.ImportedSubject.Code, null);
			}

			StringDictionary2 rejectedNCYearCodes = new StringDictionary2();
			foreach(CLPNCYear importedItem in nonExistingNCYears)
			{
				rejectedNCYearCodes.Add(importedItem.Code, null);
			}
			foreach(CLPNCYearPair ncYearPair in rejectedMatchNCYearPairs)
			{
				rejectedNCYearCodes.Add(ncYearPair.ImportedNCYear.Code, null);
			}

			StringDictionary2 rejectedDocumentTypeCodes = new StringDictionary2();
			foreach(DocumentType importedItem in nonExistingDocumentTypes)
			{
				rejectedDocumentTypeCodes.Add(importedItem.Code, null);
			}
			foreach(DocumentTypePair documentTypePair in rejectedMatchDocumentTypePairs)
			{
				rejectedDocumentTypeCodes.Add(documentTypePair.ImportedDocumentType.Code, null);
			}

			StringDictionary2 rejectedLearningStyleCodes = new StringDictionary2();
			if(!createNewLearningStyles)
			{
				foreach(CLPLearningStyle importedItem in newLearningStyles)
				{
					rejectedLearningStyleCodes.Add(importedItem.Code, null);
				}
			}
			foreach(CLPLearningStylePair learningStylePair in rejectedMatchLearningStylePairs)
			{
				rejectedLearningStyleCodes.Add(learningStylePair.ImportedLearningStyle.Code, null);
			}

			ArrayList arrNewItems = new ArrayList();
			ArrayList arrRejectedItems = new ArrayList();
			ArrayList arrPossibleMatchNoLPs = new ArrayList();
			ArrayList arrPossibleMatchLPs = new ArrayList();

			CLPStudyTopicSimple studyTopic;

			foreach(CLPStudyTopic importedItem in importedStudyTopics)
			{
				// A topic that uses any rejected subject, NC year, document type or learning style
				// code is rejected before name matching. For example, a topic using a new NC year
				// code lands here even if its name is unknown.
				if(rejectedSubjectCodes.ContainsKeysAny(importedItem.SubjectCodes) ||
					rejectedNCYearCodes.ContainsKeysAny(importedItem.NCYearCodes) ||
					rejectedDocumentTypeCodes.ContainsKeysAny(importedItem.DocumentTypeCodes) ||
					rejectedLearningStyleCodes.ContainsKeysAny(importedItem.LearningStyleCodes))
				{
					arrRejectedItems.Add(importedItem);
					continue;
				}

				// The Hashtable indexer returns null for a name not in the Load result. Names must
				// match exactly, including case.
				studyTopic = existingStudyTopics[importedItem.Name];
				if((studyTopic == null) ||
					studyTopic.StudyTopicIDAttribute.IsNull)
				{
					arrNewItems.Add(importedItem);
					continue;
				}

				// The imported topic takes the existing ID here. CreatePossibleStudyTopics sets
				// this back for topics the caller chooses to copy.
				importedItem.StudyTopicIDAttribute.Value = studyTopic.StudyTopicIDAttribute.Value;
				// For example, an existing topic whose lesson_plans_count is 0 goes to the NoLPs
				// list, and one with 3 goes to the LPs list.
				if(studyTopic.LessonPlansCount == 0)
				{
					arrPossibleMatchNoLPs.Add(importedItem);
				}
				else
				{
					arrPossibleMatchLPs.Add(importedItem);
				}
			}

			rejectedStudyTopics = (CLPStudyTopic[])arrRejectedItems.ToArray(typeof(CLPStudyTopic));
			newStudyTopics = (CLPStudyTopic[])arrNewItems.ToArray(typeof(CLPStudyTopic));
			possibleMatchStudyTopicsNoLPs = (CLPStudyTopic[])arrPossibleMatchNoLPs.ToArray(typeof(CLPStudyTopic));
			possibleMatchStudyTopicsLPs = (CLPStudyTopic[])arrPossibleMatchLPs.ToArray(typeof(CLPStudyTopic));

			// for the actions for the possible match study topics...
			skipMatchStudyTopicsNoLPs = new CLPStudyTopic[0];
			copyMatchStudyTopicsNoLPs = new CLPStudyTopic[0];
			replaceMatchStudyTopicsNoLPs = new CLPStudyTopic[0];

			skipMatchStudyTopicsLPs = new CLPStudyTopic[0];
			copyMatchStudyTopicsLPs = new CLPStudyTopic[0];
		}

		/// <summary>
		/// Only new topics and name matches chosen for copy or replace are checked. Rejected and
		/// skipped topics never reach possibleStudyTopics.
		/// </summary>
		public void CheckMissingTeachingObjectives()
		{
			ArrayList arrToCheckItems = new ArrayList();
			arrToCheckItems.AddRange(newStudyTopics);
			arrToCheckItems.AddRange(copyMatchStudyTopicsNoLPs);
			arrToCheckItems.AddRange(replaceMatchStudyTopicsNoLPs);
			arrToCheckItems.AddRange(copyMatchStudyTopicsLPs);

			ArrayList arrMissingItems = new ArrayList();
			ArrayList arrCompleteItems = new ArrayList();

			foreach(CLPStudyTopic importedItem in arrToCheckItems)
			{
				// A topic counts as missing teaching objectives when either its PoS requirements
				// or its learning objectives report a missing count above zero.
				if((importedItem.PoSRequirements.MissingPoSRequirementsCount > 0) ||
					(importedItem.LearningObjectives.MissingLearningObjectivesCount > 0))
				{
					arrMissingItems.Add(importedItem);
				}
				else
				{
					arrCompleteItems.Add(importedItem);
				}
			}

			missingTOsStudyTopics = (CLPStudyTopic[])arrMissingItems.ToArray(typeof(CLPStudyTopic));
			completeTOsStudyTopics = (CLPStudyTopic[])arrCompleteItems.ToArray(typeof(CLPStudyTopic));

			// Reset so the caller must choose again after every check.
			skipMissingTOsStudyTopics = new CLPStudyTopic[0];
			importMissingTOsStudyTopics = new CLPStudyTopic[0];
		}

		/// <summary>
		/// Must run after the caller sets importMissingTOsStudyTopics. Copied topics are renamed
		/// whether or not they reach the final set.
		/// </summary>
		public void CreatePossibleStudyTopics()
		{
			foreach(CLPStudyTopic importedItem in copyMatchStudyTopicsNoLPs)
			{
				// Sets the ID back to the attribute's PreviousValue, undoing the existing ID taken
				// in CheckExistingStudyTopics, so the copy is not tied to the existing topic.
				// Replace topics keep that ID.
				importedItem.StudyTopicIDAttribute.Value = importedItem.StudyTopicIDAttribute.PreviousValue;
				// For example, a previous name "Fractions" becomes "Copy of Fractions", cut to the
				// name's MaxLength when too long.
				importedItem.NameAttribute.Value = CLPUtilities.ConcatAndTruncate(COPY_OF_PREFIX, importedItem.NameAttribute.PreviousValue, null, importedItem.NameAttribute.MaxLength);
			}

			foreach(CLPStudyTopic importedItem in copyMatchStudyTopicsLPs)
			{
				importedItem.StudyTopicIDAttribute.Value = importedItem.StudyTopicIDAttribute.PreviousValue;
				importedItem.NameAttribute.Value = CLPUtilities.ConcatAndTruncate(COPY_OF_PREFIX, importedItem.NameAttribute.PreviousValue, null, importedItem.NameAttribute.MaxLength);
			}

			// Complete topics are always kept. Topics with missing objectives are kept only when
			// listed in importMissingTOsStudyTopics.
			ArrayList arrPossibleItems = new ArrayList();
			arrPossibleItems.AddRange(completeTOsStudyTopics);
			arrPossibleItems.AddRange(importMissingTOsStudyTopics);

			possibleStudyTopics = (CLPStudyTopic[])arrPossibleItems.ToArray(typeof(CLPStudyTopic));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPImportStudyTopicsWizard_Load")]
		public bool Load()
		{
			bool result = false;

			if(document != null)
			{
				IDbCommand cmd = createDatabaseCommandFromAttribute();
				cmd.CommandType = CommandType.StoredProcedure;

				DatabaseCommandCreator.addCommandParameter(cmd, "@study_topic_names_XML", studyTopicsNameLoadXMLContent);

				DataSet selectResult = Cache.CurrentDatabase.RetrieveDataSet(cmd);

				// add relation
				DataRelation relation = new DataRelation("SubjectNCYearDataRelation",
					selectResult.Tables[TABLE_SUBJECTS].Columns["subject_code_id"],
					selectResult.Tables[TABLE_SUBJECT_NCYEAR_LINKS].Columns["subject_code_id"]);
				selectResult.Relations.Add(relation);

				CLPCache.PopulateSubjects(selectResult.Tables[TABLE_SUBJECTS], relation);
				CLPCache.PopulateLearningStyles(selectResult.Tables[TABLE_LEARNING_STYLES]);
				existingStudyTopics = new CLPStudyTopicSimples(selectResult.Tables[TABLE_STUDY_TOPICS]);
				result = true;
			}

			return result;
		}

		private Documents collectStudyTopicsDocuments()
		{
			Documents result = new Documents();

			foreach(CLPStudyTopic studyTopic in possibleStudyTopics)
			{
				result.AddRange(studyTopic.Documents);

				foreach(CLPLessonPlan lessonPlan in studyTopic.LessonPlans.Value)
				{
					result.AddRange(lessonPlan.Documents);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns true without contacting the server when there is nothing to send. It returns
		/// false on a failed ping, on a document with only one of name and bytes, or on the first
		/// failed upload. Uploads already done are not undone.
		/// </summary>
		private bool uploadDocuments(Documents documents)
		{
			if(documents.Count == 0)
			{
				return true;
			}

			DocumentServers docUploader = new DocumentServers();

			// Ping for status
			if(!docUploader.Ping())
			{
				return false;
			}

			string attachmentName;
			byte[] attachmentBytes;
			foreach(Document document in documents)
			{
				attachmentName = document.AttachmentNameAttribute.ToString();
				attachmentBytes = importedDocumentBinarys[document.ID];

				// import is such that document names and contents may be set
				if((attachmentName.Length == 0) && (attachmentBytes == null))
					continue;

				if((attachmentName.Length > 0 && attachmentBytes == null) ||
					(attachmentName.Length == 0 && attachmentBytes != null))
					return false;

				if(!docUploader.UploadExplicit(attachmentName, attachmentBytes))
					return false;
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPImportStudyTopicsWizard_Save")]
		public bool Save()
		{
			bool result = false;

			if(!ReadOnly && document != null && possibleStudyTopics != null && possibleStudyTopics.Length > 0)
			{
				Documents allDocuments = collectStudyTopicsDocuments();

				// upload note documents
				if(!uploadDocuments(allDocuments))
				{
					// Upload failures reach the caller through the save callback, wrapped in a
					// DatabaseException that carries only this message.
					onStudyTopicSaveException(new DatabaseExceptionSimple("There was an error uploading documents!"));
				}
				else
				{
					IDbCommand cmd = createDatabaseCommandFromAttribute();
					cmd.CommandType = CommandType.StoredProcedure;

					// Each property below is evaluated here and serialises one part of
					// possibleStudyTopics. The subject and learning style parameters carry rows
					// only when the matching create flag is set.
					DatabaseCommandCreator.addCommandParameter(cmd, "@subjects_XML", subjectsSaveXMLContent);
					DatabaseCommandCreator.addCommandParameter(cmd, "@learning_styles_XML", learningStylesSaveXMLContent);

					DatabaseCommandCreator.addCommandParameter(cmd, "@study_topics_XML", studyTopicsSaveXMLContent);
					DatabaseCommandCreator.addCommandParameter(cmd, "@subject_times_XML", subjectTimesSaveXMLContent);
					DatabaseCommandCreator.addCommandParameter(cmd, "@ncyears_XML", studyTopicNCYearsSaveXMLContent);
					DatabaseCommandCreator.addCommandParameter(cmd, "@pos_requirements_XML", posRequirementsSaveXMLContent);
					DatabaseCommandCreator.addCommandParameter(cmd, "@learning_objectives_XML", learningObjectivesSaveXMLContent);

					DatabaseCommandCreator.addCommandParameter(cmd, "@note_documents_XML", allDocuments.GetSaveXMLContent());

					DatabaseCommandCreator.addCommandParameter(cmd, "@lesson_plans_XML", lessonPlansSaveXMLContent);
					DatabaseCommandCreator.addCommandParameter(cmd, "@lesson_plan_learning_objectives_XML", lessonPlanLearningObjectivesSaveXMLContent);
					DatabaseCommandCreator.addCommandParameter(cmd, "@lesson_plan_learning_styles_XML", lessonPlanLearningStylesSaveXMLContent);

					try
					{
						// The procedure runs inside the transaction and is committed before the
						// cache is refreshed from its result. The four registered duplicate and
						// in-use exceptions are reported through the callback, and any other
						// exception propagates.
						using(DatabaseTransaction transaction = new DatabaseTransaction())
						{
							DataSet selectResult = Cache.CurrentDatabase.RetrieveDataSet(cmd);
							transaction.Commit();

							// add relation
							DataRelation relation = new DataRelation("SubjectNCYearDataRelation",
								selectResult.Tables[TABLE_SUBJECTS].Columns["subject_code_id"],
								selectResult.Tables[TABLE_SUBJECT_NCYEAR_LINKS].Columns["subject_code_id"]);
							selectResult.Relations.Add(relation);

							CLPCache.PopulateSubjects(selectResult.Tables[TABLE_SUBJECTS], relation);
							CLPCache.PopulateLearningStyles(selectResult.Tables[TABLE_LEARNING_STYLES]);

							result = true;
						}
					}
					catch(DatabaseExceptionDuplicateCode e)
					{
						onStudyTopicSaveException(e);
					}
					catch(DatabaseExceptionDuplicateTitle e)
					{
						onStudyTopicSaveException(e);
					}
					catch(DatabaseExceptionDuplicateName e)
					{
						onStudyTopicSaveException(e);
					}
					catch(DatabaseExceptionDeleteInUse e)
					{
						onStudyTopicSaveException(e);
					}
				}
			}

			return result;
		}

		#region database formatting properties

		/// <summary>
		/// One row per imported topic, built by each topic's BuildNameLoadXML, so Load can return
		/// existing topics matching those names.
		/// </summary>
		private string studyTopicsNameLoadXMLContent
		{
			get
			{
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				foreach(CLPStudyTopic importedStudyTopic in importedStudyTopics)
				{
					importedStudyTopic.BuildNameLoadXML(dbXML);
				}

				return dbXML.XMLContent(CLPStudyTopic.GetNameLoadXMLColumnNames());
			}
		}

		private string subjectsSaveXMLContent
		{
			get
			{
				// When createNewSubjects is false, the parameter still carries the column names
				// but no rows.
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				if(createNewSubjects)
				{
					foreach(CLPSubjectSummary newSubject in newSubjects)
					{
						newSubject.BuildSubjectSaveXML(dbXML);
					}
				}

				return dbXML.XMLContent(CLPSubjectSummary.GetSaveXMLColumnNames());
			}
		}

		private string learningStylesSaveXMLContent
		{
			get
			{
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				if(createNewLearningStyles)
				{
					foreach(CLPLearningStyle newLearningStyle in newLearningStyles)
					{
						newLearningStyle.BuildLearningStyleSaveXML(dbXML);
					}
				}

				return dbXML.XMLContent(CLPLearningStyle.GetSaveXMLColumnNames());
			}
		}

		private string studyTopicsSaveXMLContent
		{
			get
			{
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				// One study topic row per possible topic. Copies carry the ID and name set in
				// CreatePossibleStudyTopics.
				foreach(CLPStudyTopic possibleStudyTopic in possibleStudyTopics)
				{
					possibleStudyTopic.BuildStudyTopicSaveXML(dbXML);
				}

				return dbXML.XMLContent(CLPStudyTopic.GetSaveXMLColumnNames());
			}
		}

		private string subjectTimesSaveXMLContent
		{
			get
			{
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				foreach(CLPStudyTopic possibleStudyTopic in possibleStudyTopics)
				{
					possibleStudyTopic.BuildStudyTopicSubjectTimesSaveXML(dbXML);
				}

				return dbXML.XMLContent(CLPStudyTopicSubjectTime.GetStudyTopicSubjectTimeSaveXMLColumnNames());
			}
		}

		private string studyTopicNCYearsSaveXMLContent
		{
			get
			{
				// Rows are keyed by study_topic_id, linking each topic to its NC years.
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				foreach(CLPStudyTopic possibleStudyTopic in possibleStudyTopics)
				{
					possibleStudyTopic.BuildStudyTopicNCYearsSaveXML(dbXML);
				}

				return dbXML.XMLContent(CLPNCYear.GetIDSaveXMLColumnNames("study_topic_id"));
			}
		}

		private string posRequirementsSaveXMLContent
		{
			get
			{
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				foreach(CLPStudyTopic possibleStudyTopic in possibleStudyTopics)
				{
					possibleStudyTopic.BuildStudyTopicPoSRequirementsSaveXML(dbXML);
				}

				return dbXML.XMLContent(CLPStudyTopicPoSRequirement.GetStudyTopicPoSRequirementSaveXMLColumnNames());
			}
		}

		private string learningObjectivesSaveXMLContent
		{
			get
			{
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				foreach(CLPStudyTopic possibleStudyTopic in possibleStudyTopics)
				{
					possibleStudyTopic.BuildStudyTopicLearningObjectivesSaveXML(dbXML);
				}

				return dbXML.XMLContent(CLPStudyTopicLearningObjective.GetStudyTopicLearningObjectiveSaveXMLColumnNames());
			}
		}

		private string lessonPlansSaveXMLContent
		{
			get
			{
				// Lesson plan rows for all possible topics. The two properties after it link those
				// plans, by lesson_plan_id, to learning objectives and learning styles.
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				foreach(CLPStudyTopic possibleStudyTopic in possibleStudyTopics)
				{
					possibleStudyTopic.BuildStudyTopicLessonPlansSaveXML(dbXML);
				}

				return dbXML.XMLContent(CLPLessonPlan.GetLessonPlanSaveXMLColumnNames());
			}
		}

		private string lessonPlanLearningObjectivesSaveXMLContent
		{
			get
			{
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				foreach(CLPStudyTopic possibleStudyTopic in possibleStudyTopics)
				{
					possibleStudyTopic.BuildStudyTopicLessonPlanLearningObjectivesSaveXML(dbXML);
				}

				return dbXML.XMLContent(CLPStudyTopicLearningObjective.GetIDSaveXMLColumnNames("lesson_plan_id"));
			}
		}

		private string lessonPlanLearningStylesSaveXMLContent
		{
			get
			{
				DatabaseXMLParameter dbXML = new DatabaseXMLParameter();

				foreach(CLPStudyTopic possibleStudyTopic in possibleStudyTopics)
				{
					possibleStudyTopic.BuildStudyTopicLessonPlanLearningStylesSaveXML(dbXML);
				}

				return dbXML.XMLContent(CLPLearningStyle.GetIDSaveXMLColumnNames("lesson_plan_id"));
			}
		}

		#endregion
		// helper class
		private class CLPStudyTopicSimple
		{
			/// <summary>
			/// Row view of the Load procedure's study topic table. It binds the ID, name and lesson
			/// plan count from the study_topic_id, name and lesson_plans_count columns.
			/// </summary>
			private readonly IntegerAttribute studyTopicID = new IntegerAttribute();
			private readonly StringAttribute name = new StringAttribute(false);
			private readonly IntegerAttribute lessonPlansCount = new IntegerAttribute();

			public CLPStudyTopicSimple(DataRow dataRow)
			{
				SqlBinding.BindAttribute(dataRow, "study_topic_id", studyTopicID);
				SqlBinding.BindAttribute(dataRow, "name", name);
				SqlBinding.BindAttribute(dataRow, "lesson_plans_count", lessonPlansCount);
			}

			public IntegerAttribute StudyTopicIDAttribute
			{
				get
				{
					return studyTopicID;
				}
			}

			public StringAttribute NameAttribute
			{
				get
				{
					return name;
				}
			}

			public IntegerAttribute LessonPlansCountAttribute
			{
				get
				{
					return lessonPlansCount;
				}
			}

			public int StudyTopicID
			{
				get
				{
					return studyTopicID.Value;
				}
			}

			public string Name
			{
				get
				{
					return name.Value;
				}
			}

			public int LessonPlansCount
			{
				get
				{
					return lessonPlansCount.Value;
				}
			}
		}

		// helper class
		private class CLPStudyTopicSimples
		{
			/// <summary>
			/// Keyed by topic name with Hashtable's default case-sensitive string equality. Add
			/// throws if the table holds two rows with the same name.
			/// </summary>
			private Hashtable items = new Hashtable();

			public CLPStudyTopicSimples(DataTable dataTable)
			{
				CLPStudyTopicSimple studyTopic;

				foreach(DataRow dataRow in dataTable.Rows)
				{
					studyTopic = new CLPStudyTopicSimple(dataRow);
					items.Add(studyTopic.Name, studyTopic);
				}
			}

			public int Count
			{
				get
				{
					return items.Count;
				}
			}

			public CLPStudyTopicSimple this[string name]
			{
				get
				{
					return (CLPStudyTopicSimple)items[name];
				}
			}
		}

		// helper class
		private sealed class DatabaseExceptionSimple : DatabaseException
		{
			/// <summary>
			/// Exception that carries a fixed message by overriding Message. It lets upload errors
			/// use the DatabaseException-typed save callback.
			/// </summary>
			private readonly string message;

			public override string Message
			{
				get
				{
					return message;
				}
			}

			public DatabaseExceptionSimple(string message)
			{
				this.message = message;
			}
		}
	}
}
