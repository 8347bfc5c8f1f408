using SYMETRO.Entities;
using System;
using System.Collections;
using System.Data;
using System.Xml;

namespace SYMETRO.Processes
{
    /// <summary>
    /// Provides the import Programmes of Study/Requirements wizard
    /// operations.
    /// </summary>
    [ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.Publish)]
    public sealed class CLPImportPoSRequirementsWizard : AbstractProcess
    {
        private const int TABLE_SUBJECTS = 0;
        private const int TABLE_SUBJECT_NCYEAR_LINKS = 1;
        private const int TABLE_PROGRAMMES_OF_STUDY = 2;
        private const int TABLE_POS_HEADINGS = 3;
        private const int TABLE_POS_REQUIREMENTS = 4;
        private const int TABLE_COUNT = 5;

        public PoSRequirementLoadExceptionDelegate PoSRequirementLoadException;
        public PoSRequirementFormatExceptionDelegate PoSRequirementFormatException;
        public PoSRequirementSaveExceptionDelegate PoSRequirementSaveException;
        private XmlDocument document;
        private CLPSubjectSummarys importedSubjects;
        private CLPKeyStages importedKeyStages;
        private CLPProgrammeOfStudys importedProgrammeOfStudys;
        private CLPSubjectSummary[] newSubjects;
        private CLPSubjectPair[] possibleMatchSubjectPairs;
        private CLPSubjectSummary[] existingSubjects;
        private bool createNewSubjects;
        private CLPSubjectPair[] confirmedMatchSubjectPairs;
        private CLPSubjectPair[] rejectedMatchSubjectPairs;
        private CLPKeyStage[] nonExistingKeyStages;
        private CLPKeyStagePair[] possibleMatchKeyStagePairs;
        private CLPKeyStage[] existingKeyStages;
        private CLPKeyStagePair[] confirmedMatchKeyStagePairs;
        private CLPKeyStagePair[] rejectedMatchKeyStagePairs;
        private CLPProgrammeOfStudy[] rejectedProgrammeOfStudys;
        private CLPProgrammeOfStudy[] parentChangeProgrammeOfStudys;
        private CLPProgrammeOfStudy[] possibleProgrammeOfStudys;
        private CLPPoSHeading[] deletePoSHeadings;
        private CLPPoSRequirement[] deletePoSRequirements;

        private void onPoSRequirementLoadException(SystemException caught)
        {
            if (PoSRequirementLoadException != null)
                PoSRequirementLoadException(caught);
        }

        private void onPoSRequirementFormatException(SystemException caught)
        {
            if (PoSRequirementFormatException != null)
                PoSRequirementFormatException(caught);
        }

        private void onPoSRequirementSaveException(DatabaseException caught)
        {
            if (PoSRequirementSaveException != null)
                PoSRequirementSaveException(caught);
        }

        static CLPImportPoSRequirementsWizard()
        {
            // Registering these types lets the database layer raise them as the specific
            // exceptions that Save catches.
            DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateCode));
            DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateReference));
            DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateTitle));
        }

        /// <summary>
        /// Initializes a new instance of the ImportPoSRequirementsWizard class.
        /// </summary>
        /// <remarks>
        /// <para>This ensures the CLP cached has been initialized.</para>
        /// </remarks>
        public CLPImportPoSRequirementsWizard() : base()
        {
            // The cache is filled first, because every lookup by code in the checks reads from it.
            CLPCache.Populate();
        }

        /// <summary>
        /// Returns the list of new subjects to be created.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPSubjectSummary[] NewSubjects { get { return newSubjects; } }

        /// <summary>
        /// Returns the list of subject pairs consisting of an existing
        /// subject with the same code as a new subject grouped with
        /// that new subject.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPSubjectPair[] PossibleMatchSubjectPairs { get { return possibleMatchSubjectPairs; } }

        /// <summary>
        /// Returns the list of subjects that exist already.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPSubjectSummary[] ExistingSubjects { get { return existingSubjects; } }

        /// <summary>
        /// Gets or sets whether tentative subjects are included in the decisions on
        /// which programme of study to include.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public bool CreateNewSubjects
        {
            get { return createNewSubjects; }
            set { createNewSubjects = value; }
        }

        /// <summary>
        /// Gets or sets the pairs of subjects that should be treated
        /// as duplicates.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPSubjectPair[] ConfirmedMatchSubjectPairs
        {
            get { return confirmedMatchSubjectPairs; }
            set { confirmedMatchSubjectPairs = value; }
        }

        /// <summary>
        /// Gets or sets the pairs of subjects that should not be decemed
        /// duplicated.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPSubjectPair[] RejectedMatchSubjectPairs
        {
            get { return rejectedMatchSubjectPairs; }
            set { rejectedMatchSubjectPairs = value; }
        }

        /// <summary>
        /// Returns the list of new key stages to be created.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPKeyStage[] NonExistingKeyStages { get { return nonExistingKeyStages; } }

        /// <summary>
        /// Returns the list key stage pairs consisting of an existing
        /// key stage with the same code as a new key stage grouped with
        /// that new key stage.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPKeyStagePair[] PossibleMatchKeyStagePairs { get { return possibleMatchKeyStagePairs; } }

        /// <summary>
        /// Returns the list of key stages that exist already.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPKeyStage[] ExistingKeyStages { get { return existingKeyStages; } }

        /// <summary>
        /// Gets or sets the key stage pairs that should be treated
        /// as duplicates.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPKeyStagePair[] ConfirmedMatchKeyStagePairs
        {
            get { return confirmedMatchKeyStagePairs; }
            set { confirmedMatchKeyStagePairs = value; }
        }

        /// <summary>
        /// Gets or sets the key stage pairs that should not be decemed
        /// duplicated.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPKeyStagePair[] RejectedMatchKeyStagePairs
        {
            get { return rejectedMatchKeyStagePairs; }
            set { rejectedMatchKeyStagePairs = value; }
        }

        /// <summary>
        /// Returns the list of programmes of study that were rejected because
        /// of missing subjects or key stages.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPProgrammeOfStudy[] RejectedProgrammeOfStudys { get { return rejectedProgrammeOfStudys; } }

        /// <summary>
        /// Returns the list of programmes of study that were rejected because
        /// they map to a different root programme of study.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPProgrammeOfStudy[] ParentChangeProgrammeOfStudys { get { return parentChangeProgrammeOfStudys; } }

        /// <summary>
        /// Returns the list of programmes of study that are not rejected.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPProgrammeOfStudy[] PossibleProgrammeOfStudys { get { return possibleProgrammeOfStudys; } }

        /// <summary>
        /// Returns the list of PoS headings that should be deleted
        /// because they have one or more dependent PoS requirements.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPPoSHeading[] DeletePoSHeadings { get { return deletePoSHeadings; } }

        /// <summary>
        /// Returns the list of PoS requirements that should be deleted.
        /// </summary>
        /// <remarks>
        /// <para>It is the responsibility of the caller to refresh the user interface
        /// when called by the UI server.</para>
        /// </remarks>
        public CLPPoSRequirement[] DeletePoSRequirements { get { return deletePoSRequirements; } }

        /// <summary>
        /// Returns the default file name for loading PoS requirement XML files.
        /// </summary>
        /// <returns>The default file name.</returns>
        public string DefaultFileName()
        {
            // With no default directory set this is just the pattern *.xml.
            string result = '*' + "." + "xml";

            if ((SYMETRO.Entities.CLPCache.DefaultPoSRequirementImportDirectory != null) && (SYMETRO.Entities.CLPCache.DefaultPoSRequirementImportDirectory != string.Empty))
                result = System.IO.Path.Combine(SYMETRO.Entities.CLPCache.DefaultPoSRequirementImportDirectory, result);

            return (result);
        }

        /// <summary>
        /// Loads an XML document containing PoS requirements.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns><c>true</c> if the file was loaded; otherwise, <c>false</c></returns>
        public bool LoadImportFile(string fileName)
        {
            bool result = false;

            try
            {
                document = new XmlDocument();
                // With no resolver set, external DTDs and entities are not fetched while the file
                // loads.
                document.XmlResolver = null;
                document.Load(fileName);
                result = true;
            }
            catch (System.SystemException e)
            {
                onPoSRequirementLoadException(e);
            }

            return (result);
        }

        /// <summary>
        /// Validates the loaded PoS requirements XML document against its schema.
        /// </summary>
        /// <returns><c>true</c> if the document is valid; otherwise, <c>false</c></returns>
        public bool CheckImportFileFormat()
        {
            bool result = false;

            try
            {
                // The root element name and namespace are checked before schema validation, so a
                // file of another kind fails with a file type error.
                if ((document.DocumentElement.Name != "CLPPoSRequirementsRoot") || (document.DocumentElement.NamespaceURI != "http://www.symetro.co.uk/CLPPR"))
                {
                    throw new System.Xml.XmlException("File type failure.");
                }

                if (!CLPUtilities.XML.ValidateXMLDocument(document))
                {
                    throw new System.Xml.XmlException("Schema validation failure.");
                }

                result = true;
            }
            catch (System.SystemException e)
            {
                onPoSRequirementFormatException(e);
            }

            return (result);
        }

        /// <summary>
        /// Processes the loaded PoS requirements XML document into objects.
        /// </summary>
        public void ProcessImportFile()
        {
            // This must follow a successful format check. Programmes are built with the imported
            // subjects and key stages so they can resolve their codes.
            XmlElement root = document.DocumentElement;

            importedSubjects = new CLPSubjectSummarys(root);
            importedKeyStages = new CLPKeyStages(root);
            importedProgrammeOfStudys = new CLPProgrammeOfStudys(root, importedSubjects, importedKeyStages);
        }

        /// <summary>
        /// Detect new subjects in the document.
        /// </summary>
        public void CheckExistingSubjects()
        {
            // Each imported subject is looked up by code in the cache. An unknown code is new, a
            // matching code with a different title needs the user to decide, and a matching code
            // and title counts as existing. Titles are compared without regard to case.
            ArrayList newSubjectList = new ArrayList();
            ArrayList possibleMatchSubjectPairList = new ArrayList();
            ArrayList existingSubjectList = new ArrayList();
            CLPSubjectSummary oldImportedSubject;

            // linear search for each imported subject
            foreach (CLPSubjectSummary importedSubject in importedSubjects)
            {
                oldImportedSubject = SYMETRO.Entities.CLPCache.FindSubjectByCode(importedSubject.Code);
                if (oldImportedSubject == null)
                {
                    // no match, so is a new subject
                    newSubjectList.Add(importedSubject);
                }
                else
                {
                    // use existing subject ID
                    importedSubject.SubjectCodeIDAttribute.Value = oldImportedSubject.SubjectCodeIDAttribute.Value;

                    // same code, same title?
                    if (String.Compare(oldImportedSubject.Title, importedSubject.Title, true) != 0)
                    {
                        possibleMatchSubjectPairList.Add(new CLPSubjectPair(importedSubject, oldImportedSubject));
                    } // same code, different title
                    else
                    {
                        existingSubjectList.Add(importedSubject);
                    } // same code and title
                } // matching code
            }

            newSubjects = (CLPSubjectSummary[])(newSubjectList.ToArray(typeof(CLPSubjectSummary)));
            possibleMatchSubjectPairs = (CLPSubjectPair[])(possibleMatchSubjectPairList.ToArray(typeof(CLPSubjectPair)));
            existingSubjects = (CLPSubjectSummary[])(existingSubjectList.ToArray(typeof(CLPSubjectSummary)));
            // The user's earlier decisions are reset here, so this must be called before
            // CreateNewSubjects and the match pair lists are set.
            createNewSubjects = false;
            confirmedMatchSubjectPairs = new CLPSubjectPair[0];
            rejectedMatchSubjectPairs = new CLPSubjectPair[0];
        }

        /// <summary>
        /// Detect new key stages in the document.
        /// </summary>
        public void CheckExistingKeyStages()
        {
            // This follows the same three-way split as subjects, comparing descriptions without
            // regard to case and copying the existing ID on any code match.
            ArrayList nonExistingKeyStageList = new ArrayList();
            ArrayList possibleMatchKeyStagePairList = new ArrayList();
            ArrayList existingKeyStageList = new ArrayList();
            CLPKeyStage oldImportedKeyStage;

            // linear search for each imported key stage
            foreach (CLPKeyStage importedKeyStage in importedKeyStages)
            {
                oldImportedKeyStage = SYMETRO.Entities.CLPCache.FindKeyStageByCode(importedKeyStage.Code);
                if (oldImportedKeyStage == null)
                {
                    // no match, so is a new key stage
                    nonExistingKeyStageList.Add(importedKeyStage);
                }
                else
                {
                    // use existing key stage ID
                    importedKeyStage.KeyStageIDAttribute.Value = oldImportedKeyStage.KeyStageIDAttribute.Value;

                    // same code, same description?
                    if (String.Compare(oldImportedKeyStage.Description, importedKeyStage.Description, true) != 0)
                    {
                        possibleMatchKeyStagePairList.Add(new CLPKeyStagePair(importedKeyStage, oldImportedKeyStage));
                    } // same code, different description
                    else
                    {
                        existingKeyStageList.Add(importedKeyStage);
                    } // same code and description
                } // matching code
            }

            nonExistingKeyStages = (CLPKeyStage[])(nonExistingKeyStageList.ToArray(typeof(CLPKeyStage)));
            possibleMatchKeyStagePairs = (CLPKeyStagePair[])(possibleMatchKeyStagePairList.ToArray(typeof(CLPKeyStagePair)));
            existingKeyStages = (CLPKeyStage[])(existingKeyStageList.ToArray(typeof(CLPKeyStage)));
            // The user's earlier key stage decisions are reset on every call.
            confirmedMatchKeyStagePairs = new CLPKeyStagePair[0];
            rejectedMatchKeyStagePairs = new CLPKeyStagePair[0];
        }

        public void CheckExistingProgrammesOfStudy()
        {
            StringDictionary2 rejectedSubjectIDs = new StringDictionary2();

            // New subjects count as rejected unless CreateNewSubjects is set, so
            // CheckExistingSubjects, which resets that flag to false, must run before the caller
            // sets it and before this method.
            if (!createNewSubjects)
                foreach (CLPSubjectSummary newSubject in newSubjects)
                    rejectedSubjectIDs.Add(newSubject.Code, null);

            // Rejecting a pair drops every programme that uses the imported subject's code. Pairs
            // that are neither confirmed nor rejected are not rejected, so leaving a pair
            // undecided behaves like confirming it.
            foreach (CLPSubjectPair rejectedMatchSubjectPair in rejectedMatchSubjectPairs)
                rejectedSubjectIDs.Add(rejectedMatchSubjectPair.ImportedSubject.Code, null);

            StringDictionary2 rejectedKeyStageIDs = new StringDictionary2();

            // Unmatched key stages are always rejected, because the save sends no key stage XML
            // and so never creates key stages.
            foreach (CLPKeyStage nonExistingKeyStage in nonExistingKeyStages)
                rejectedKeyStageIDs.Add(nonExistingKeyStage.Code, null);

            foreach (CLPKeyStagePair rejectedMatchKeyStagePair in rejectedMatchKeyStagePairs)
                rejectedKeyStageIDs.Add(rejectedMatchKeyStagePair.ImportedKeyStage.Code, null);

            ArrayList rejectedProgrammeOfStudyList = new ArrayList();
            ArrayList parentChangeProgrammeOfStudyList = new ArrayList();
            ArrayList possibleProgrammeOfStudyList = new ArrayList();
            CLPProgrammeOfStudy oldProgrammeOfStudy;

            // A programme of study is rejected if any one of its subject codes or key stage codes
            // is in a rejected set, so one unmatched subject drops the whole programme and all its
            // headings and requirements.
            foreach (CLPProgrammeOfStudy importedProgrammeOfStudy in importedProgrammeOfStudys)
            {
                // has this PoS been rejected because it refers to a rejected subject or key stage?
                if (rejectedSubjectIDs.ContainsKeysAny(importedProgrammeOfStudy.SubjectCodes)
                    || rejectedKeyStageIDs.ContainsKeysAny(importedProgrammeOfStudy.KeyStageCodes))
                {
                    rejectedProgrammeOfStudyList.Add(importedProgrammeOfStudy);
                } // rejectable
                else
                {
                    possibleProgrammeOfStudyList.Add(importedProgrammeOfStudy);

                    // find any existing PoS with the same code
                    oldProgrammeOfStudy = (CLPProgrammeOfStudy)SYMETRO.Entities.CLPCache.ProgrammeOfStudys.ItemByCode(importedProgrammeOfStudy.Code);
                    if (oldProgrammeOfStudy != null)
                    {
                        // Taking the existing ID makes the save update the stored programme under
                        // the same code instead of inserting a second one.
                        importedProgrammeOfStudy.ProgrammeOfStudyIDAttribute.Value = oldProgrammeOfStudy.ProgrammeOfStudyIDAttribute.Value;
                    }
                } // possible
            }

            CLPProgrammeOfStudy rootProgrammeOfStudy;

            ArrayList possibleImportedPoSHeadings = new ArrayList();
            ArrayList possibleImportedPoSRequirements = new ArrayList();

            foreach (CLPProgrammeOfStudy possibleProgrammeOfStudy in possibleProgrammeOfStudyList)
            {
                possibleProgrammeOfStudy.CollectPoSHeadings(possibleImportedPoSHeadings);
                possibleProgrammeOfStudy.CollectPoSRequirements(possibleImportedPoSRequirements);
            }

            // check imported PoS headings
            CLPPoSHeading oldImportedPoSHeading;

            // Headings and requirements are gathered only from programmes that were not rejected,
            // so items under a rejected programme are never matched or given existing IDs.
            foreach (CLPPoSHeading possibleImportedPoSHeading in possibleImportedPoSHeadings)
            {
                oldImportedPoSHeading = (CLPPoSHeading)SYMETRO.Entities.CLPCache.PoSHeadings.ItemByCode(possibleImportedPoSHeading.Code);
                if (oldImportedPoSHeading != null)
                {
                    possibleImportedPoSHeading.PoSHeadingIDAttribute.Value = oldImportedPoSHeading.PoSHeadingIDAttribute.Value;
                    // A matched heading is marked NoChange after taking the existing ID. Only
                    // unmatched headings keep the status they were given when parsed.
                    possibleImportedPoSHeading.Status = CLPStatusEnum.NoChange;

                    // A heading that now sits under a different parent moves its whole root
                    // programme from the possible list to the parent change list, so nothing in
                    // that programme is saved. The Contains check stops a root that has several
                    // moved items from being added twice.
                    if (!possibleImportedPoSHeading.SameParent(oldImportedPoSHeading))
                    {
                        rootProgrammeOfStudy = possibleImportedPoSHeading.RootProgrammeOfStudy;
                        if (possibleProgrammeOfStudyList.Contains(rootProgrammeOfStudy))
                        {
                            possibleProgrammeOfStudyList.Remove(rootProgrammeOfStudy);
                            parentChangeProgrammeOfStudyList.Add(rootProgrammeOfStudy);
                        }
                    }
                } // imported PoS heading exists already
            } // imported PoS heading check

            // check imported PoS requirements
            CLPPoSRequirement oldImportedPoSRequirement;

            foreach (CLPPoSRequirement possibleImportedPoSRequirement in possibleImportedPoSRequirements)
            {
                oldImportedPoSRequirement = (CLPPoSRequirement)SYMETRO.Entities.CLPCache.PoSRequirements.ItemByCode(possibleImportedPoSRequirement.Code);
                if (oldImportedPoSRequirement != null)
                {
                    possibleImportedPoSRequirement.PoSRequirementIDAttribute.Value = oldImportedPoSRequirement.PoSRequirementIDAttribute.Value;
                    possibleImportedPoSRequirement.Status = CLPStatusEnum.NoChange;

                    // This is the same parent change rule as for headings. A root already moved by
                    // a heading is no longer in the possible list and is skipped.
                    if (!possibleImportedPoSRequirement.SameParent(oldImportedPoSRequirement))
                    {
                        rootProgrammeOfStudy = possibleImportedPoSRequirement.RootProgrammeOfStudy;
                        if (possibleProgrammeOfStudyList.Contains(rootProgrammeOfStudy))
                        {
                            possibleProgrammeOfStudyList.Remove(rootProgrammeOfStudy);
                            parentChangeProgrammeOfStudyList.Add(rootProgrammeOfStudy);
                        }
                    }
                } // imported PoS requirement exists already
            } // imported PoS requirement check

            // These lists are cleared so they can be reused. The heading list is then rebuilt only
            // from the programmes that are still possible after the parent change checks.
            possibleImportedPoSHeadings.Clear();
            possibleImportedPoSRequirements.Clear();

            // check differences between imported and existing PoS structures
            ArrayList deletePoSHeadingList = new ArrayList();
            ArrayList deletePoSRequirementList = new ArrayList();

            // look for deletion of PoS headings and requirements that only appear in existing root PoS
            // the objects fetched from the cache and stored as the existing PoS appear to be modifiable...
            CLPProgrammeOfStudy oldProgrammeOfStudy1;         // existing

            // An existing top-level heading whose code is missing from the imported programme is
            // queued for removal. Only programmes still in the possible list are compared, so
            // rejected and parent change programmes never cause deletions.
            foreach (CLPProgrammeOfStudy possibleProgrammeOfStudy in possibleProgrammeOfStudyList)
            {
                possibleProgrammeOfStudy.CollectPoSHeadings(possibleImportedPoSHeadings);
                oldProgrammeOfStudy1 = (CLPProgrammeOfStudy)SYMETRO.Entities.CLPCache.ProgrammeOfStudys.ItemByCode(possibleProgrammeOfStudy.Code);
                if (oldProgrammeOfStudy1 != null)
                {
                    foreach (CLPPoSHeading oldPoSHeading1 in oldProgrammeOfStudy1.PoSHeadings)
                    {
                        if (!possibleProgrammeOfStudy.PoSHeadings.ExistsCode(oldPoSHeading1.Code))
                        {
                            // The removal entry is a copy, so setting Remove does not change the
                            // status of the heading held in the cache.
                            CLPPoSHeading oldPoSHeading = new CLPPoSHeading(oldPoSHeading1);

                            oldPoSHeading.Status = CLPStatusEnum.Remove;
                            deletePoSHeadingList.Add(oldPoSHeading);
                        }
                    }
                }
            }

            // only need to check descendents on new PoS requirements because they cannot be added in
            // the document editor at the root of the tree (there are no empty PoS requirements in the
            // XML schema) unlike PoS headings
            foreach (CLPPoSHeading possibleImportedPoSHeading in possibleImportedPoSHeadings)
            {
                oldImportedPoSHeading = (CLPPoSHeading)SYMETRO.Entities.CLPCache.PoSHeadings.ItemByCode(possibleImportedPoSHeading.Code);
                if (oldImportedPoSHeading != null)
                {
                    // Child headings and requirements of each matched imported heading are
                    // compared by code. Existing children with no imported counterpart are queued
                    // for removal as copies. A heading's whole subtree is removed only through its
                    // parent's entry.
                    foreach (CLPPoSHeading oldPoSHeading in oldImportedPoSHeading.PoSHeadings)
                    {
                        if (!possibleImportedPoSHeading.PoSHeadings.ExistsCode(oldPoSHeading.Code))
                        {
                            CLPPoSHeading oldPoSHeading2 = new CLPPoSHeading(oldPoSHeading);

                            oldPoSHeading2.Status = CLPStatusEnum.Remove;
                            deletePoSHeadingList.Add(oldPoSHeading2);
                        }
                    }
                    foreach (CLPPoSRequirement oldPoSRequirement in oldImportedPoSHeading.PoSRequirements)
                    {
                        if (!possibleImportedPoSHeading.PoSRequirements.ExistsCode(oldPoSRequirement.Code))
                        {
                            CLPPoSRequirement oldPoSRequirement2 = new CLPPoSRequirement(oldPoSRequirement);

                            oldPoSRequirement2.Status = CLPStatusEnum.Remove;
                            deletePoSRequirementList.Add(oldPoSRequirement2);
                        }
                    }
                }
            }

            // Every result array is replaced on each call, so running the check again after the
            // user changes a decision rebuilds all lists from scratch.
            rejectedProgrammeOfStudys = (CLPProgrammeOfStudy[])(rejectedProgrammeOfStudyList.ToArray(typeof(CLPProgrammeOfStudy)));
            parentChangeProgrammeOfStudys = (CLPProgrammeOfStudy[])(parentChangeProgrammeOfStudyList.ToArray(typeof(CLPProgrammeOfStudy)));
            possibleProgrammeOfStudys = (CLPProgrammeOfStudy[])(possibleProgrammeOfStudyList.ToArray(typeof(CLPProgrammeOfStudy)));
            deletePoSHeadings = (CLPPoSHeading[])(deletePoSHeadingList.ToArray(typeof(CLPPoSHeading)));
            deletePoSRequirements = (CLPPoSRequirement[])(deletePoSRequirementList.ToArray(typeof(CLPPoSRequirement)));
        }

        /// <summary>
        /// Reloads the existing subjects and PoS requirements into the cache.
        /// </summary>
        /// <returns><c>true</c> if a document is loaded and the cache was refreshed, <c>false</c> otherwise.</returns>
        [DatabaseCommandCreator.DatabaseCommandAttribute("symetro.clp_pix_CLPImportPoSRequirementsWizard_Load")]
        public bool Load()
        {
            bool result = false;
            // Without a loaded document nothing is read, the cache is left unchanged and the
            // method returns false.
            if (document != null)
            {
                IDbCommand command = base.createDatabaseCommandFromAttribute();
                command.CommandType = CommandType.StoredProcedure;
                DataSet ds = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataSet(command);
                // set up the mappings between the tables in the dataset
                DataRelation subjectNCYearRelation
                    = new DataRelation("SubjectNCYearDataRelation",
                    ds.Tables[TABLE_SUBJECTS].Columns["subject_code_id"],
                    ds.Tables[TABLE_SUBJECT_NCYEAR_LINKS].Columns["subject_code_id"]);
                ds.Relations.Add(subjectNCYearRelation);
                result = true;
                // The cache is refreshed from the database's result rather than from the imported
                // objects, so it shows what was actually stored.
                SYMETRO.Entities.CLPCache.PopulateSubjects(ds.Tables[TABLE_SUBJECTS], subjectNCYearRelation);
                SYMETRO.Entities.CLPCache.PopulatePoSRs(ds.Tables[TABLE_PROGRAMMES_OF_STUDY], ds.Tables[TABLE_POS_HEADINGS], ds.Tables[TABLE_POS_REQUIREMENTS]);
            }
            return result;
        }

        /// <summary>
        /// Saves the Imported PoS requirements.
        /// </summary>
        /// <returns><c>true</c> if the save succeeds, <c>false</c> otherwise.</returns>
        [DatabaseCommandCreator.DatabaseCommandAttribute("symetro.clp_pix_CLPImportPoSRequirementsWizard_Save")]
        public bool Save()
        {
            bool result = false;

            // Nothing is sent unless the wizard is writable, a document is loaded and at least one
            // programme survived the checks. Deletions alone are never saved.
            if (!base.ReadOnly && document != null && possibleProgrammeOfStudys != null && possibleProgrammeOfStudys.Length > 0)
            {
                // Create a command that will call the stored procedure
                IDbCommand command = base.createDatabaseCommandFromAttribute();
                command.CommandType = CommandType.StoredProcedure;

                // Add the Xml content to the command
                DatabaseCommandCreator.addCommandParameter(command, "@subjects_XML", this.subjectsSaveXMLContent);
                DatabaseCommandCreator.addCommandParameter(command, "@programmes_of_study_XML", this.programmeOfStudysSaveXMLContent);
                DatabaseCommandCreator.addCommandParameter(command, "@pos_headings_XML", this.poSHeadingsSaveXMLContent);
                DatabaseCommandCreator.addCommandParameter(command, "@pos_requirements_XML", this.poSRequirementsSaveXMLContent);

                // Execute the command
                try
                {
                    // The commit happens before the cache is refreshed, so an error while building
                    // the relation or refreshing the cache comes after the changes are already
                    // stored.
                    using (DatabaseTransaction t = new DatabaseTransaction())
                    {
                        DataSet ds = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataSet(command);
                        t.Commit();
                        // set up the mappings between the tables in the dataset
                        DataRelation subjectNCYearRelation
                            = new DataRelation("SubjectNCYearDataRelation",
                            ds.Tables[TABLE_SUBJECTS].Columns["subject_code_id"],
                            ds.Tables[TABLE_SUBJECT_NCYEAR_LINKS].Columns["subject_code_id"]);
                        ds.Relations.Add(subjectNCYearRelation);
                        result = true;
                        SYMETRO.Entities.CLPCache.PopulateSubjects(ds.Tables[TABLE_SUBJECTS], subjectNCYearRelation);
                        SYMETRO.Entities.CLPCache.PopulatePoSRs(ds.Tables[TABLE_PROGRAMMES_OF_STUDY], ds.Tables[TABLE_POS_HEADINGS], ds.Tables[TABLE_POS_REQUIREMENTS]);
                    }
                }
                catch (DatabaseExceptionDuplicateCode laughterCaught)
                {
                    onPoSRequirementSaveException(laughterCaught);
                }
                catch (DatabaseExceptionDuplicateReference shortBreadCaught)
                {
                    onPoSRequirementSaveException(shortBreadCaught);
                }
                catch (DatabaseExceptionDuplicateTitle samePantoMimeCaught)
                {
                    onPoSRequirementSaveException(samePantoMimeCaught);
                }
            } // do it!

            return (result);
        }

        private string subjectsSaveXMLContent
        {
            get
            {
                DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

                // New subjects are sent only when the user chose to create them. Otherwise an
                // empty subject set is sent.
                if (createNewSubjects)
                    foreach (CLPSubjectSummary newSubject in newSubjects)
                        newSubject.BuildSubjectSaveXML(xmlParameter);

                return (xmlParameter.XMLContent(CLPSubjectSummary.GetSaveXMLColumnNames()));
            }
        }

        private string programmeOfStudysSaveXMLContent
        {
            get
            {
                DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

                foreach (CLPProgrammeOfStudy possibleProgrammeOfStudy in possibleProgrammeOfStudys)
                    possibleProgrammeOfStudy.BuildProgrammeOfStudySaveXML(xmlParameter);

                return (xmlParameter.XMLContent(CLPProgrammeOfStudy.GetSaveXMLColumnNames()));
            }
        }

        private string poSHeadingsSaveXMLContent
        {
            get
            {
                DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

                foreach (CLPProgrammeOfStudy possibleProgrammeOfStudy in possibleProgrammeOfStudys)
                    possibleProgrammeOfStudy.BuildPoSHeadingsSaveXML(xmlParameter);

                // Removal entries go in the same parameter as the saved headings, and each entry's
                // Remove status tells the procedure to delete it.
                foreach (CLPPoSHeading deletePoSHeading in deletePoSHeadings)
                    deletePoSHeading.BuildPoSHeadingSaveXML(xmlParameter);

                return (xmlParameter.XMLContent(CLPPoSHeading.GetSaveXMLColumnNames()));
            }
        }

        private string poSRequirementsSaveXMLContent
        {
            get
            {
                DatabaseXMLParameter xmlParameter = new DatabaseXMLParameter();

                foreach (CLPProgrammeOfStudy possibleProgrammeOfStudy in possibleProgrammeOfStudys)
                    possibleProgrammeOfStudy.BuildPoSRequirementsSaveXML(xmlParameter);

                foreach (CLPPoSRequirement deletePoSRequirement in deletePoSRequirements)
                    deletePoSRequirement.BuildPoSRequirementSaveXML(xmlParameter);

                return (xmlParameter.XMLContent(CLPPoSRequirement.GetSaveXMLColumnNames()));
            }
        }
    }
}
