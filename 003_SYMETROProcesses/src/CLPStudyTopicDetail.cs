namespace SYMETRO.Processes
{
    using System;
    using System.Collections;
    using System.Data;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;
    using static CLPUtilities;
    using static DatabaseCommandCreator;
    using SYMETRO.Entities;

    #region CLPStudyTopicDetail class declarations

    [ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.Public)]
    public sealed class CLPStudyTopicDetail : AbstractProcess
    {
/// <summary>
/// A message reporting that some applied study topics could not be updated automatically.
/// </summary>
private const string MSG_ANY_NON_AUTO_ASTACS =
@"This Study Topic has been applied to one or more current or future Teaching Plans.

For some of these ""Applied"" Study Topics, either delivery has started or they have been manually adapted and the system was unable to automatically make changes to these for you.

You will have to manually update the selection of those Lesson Plans that are ""Applied"" and the required Display Order yourself.";
/// <summary>
/// An exception that reports a document download failure.
/// </summary>
private const string MSG_EXCEPT_DOCUMENT_DOWNLOAD_FAILURE = @"Document download failure.";
/// <summary>
/// A note/document summary that records the fact that one or more notes/documents from an original lesson plan have not been copied.
/// </summary>
private const string MSG_NOTES_DOCUMENTS_NOT_COPIED_SUMMARY = @"<Notes/Documents not copied>";
/// <summary>
/// A note link for a note/document summary that records the fact that one or more notes/documents from an original lesson plan have not been copied.
/// </summary>
private const string MSG_NOTES_DOCUMENTS_NOT_COPIED_NOTE = @"{0} Note(s)/Document(s) were not copied from the original Lesson Plan.

If you wish to re-use any Note/Document, make a copy of each original and link the copy here.";

#region constants

/// <summary>
/// The offset of a Lesson Plan table in the populate further DataSet that was returned by the CLPStudyTopicDetail_PopulateFurther stored procedure.
/// </summary>
private const int TABLE_LESSON_PLAN_OFFSET = 0;
/// <summary>
/// The offset of a Note/Document table in the populate further DataSet that was returned by the CLPStudyTopicDetail_PopulateFurther stored procedure.
/// </summary>
private const int TABLE_NOTES_DOCUMENTS_OFFSET = 1;
/// <summary>
/// The offset of a Learning Objective table in the populate further DataSet that was returned by the CLPStudyTopicDetail_PopulateFurther stored procedure.
/// </summary>
private const int TABLE_LEARNING_OBJECTIVES_OFFSET = 2;
/// <summary>
/// The offset of a Learning Style table in the populate further DataSet that was returned by the CLPStudyTopicDetail_PopulateFurther stored procedure.
/// </summary>
private const int TABLE_LEARNING_STYLES_OFFSET = 3;
/// <summary>
/// The number of tables per Lesson Plan in the populate further DataSet that was returned by the CLPStudyTopicDetail_PopulateFurther stored procedure.
/// </summary>
private const int TABLE_COUNT_PER = 4;
/// <summary>
/// The offset of the message table in the DataSet that was returned by the CLPStudyTopicDetail_Save stored procedure.
/// </summary>
private const int TABLE_MESSAGE = 7;
/// <summary>
/// The date format that is converted to and from a string when used as part of a default file name for uploaded content.
/// </summary>
/// <seealso cref="System.DateTime.ToString(System.String)"/>
/// <seealso cref="Utilities.UtilitiesDateTime.Date"/>
private const string DATE_FORMAT = @"yyyyMMdd";
#endregion

#region outputs

#region StudyTopicSaveMessage event

public CLPStudyTopicSaveMessageDelegate StudyTopicSaveMessage;

/// <summary>
/// Raises the <see cref="StudyTopicSaveMessage"/> event.
/// </summary>
private void onStudyTopicSaveMessage(string message)
{
    if (StudyTopicSaveMessage != null)
    {
        StudyTopicSaveMessage(message);
    }
}
#endregion

#region StudyTopicExportException event

public StudyTopicExportExceptionDelegate StudyTopicExportException;

/// <summary>
/// Raises the <see cref="StudyTopicExportException"/> event.
/// </summary>
private void onStudyTopicExportException(SystemException caught)
{
    if (StudyTopicExportException != null)
    {
        StudyTopicExportException(caught);
    }
}
#endregion

#endregion

#region properties

#region permissions
/// <summary>
/// Is edit permission available to the user?
/// </summary>
public bool CanEdit
{
    // Editing requires the process to be available and also not read-only.
    get
    {
        string processName = "CLPStudyTopic-Edit";
        return (Cache.ProcessAvailable(processName) && !Cache.ProcessReadOnly(processName));
    }
}
#endregion
#endregion

#region class variables

/// <summary>
/// The CLP study topic being edited.
/// </summary>
private CLPStudyTopic studyTopic;
#endregion

#region construction and destruction

/// <summary>
/// These exception types are registered once per process, before any instance exists, and Save
/// catches both of them.
/// </summary>
static CLPStudyTopicDetail()
{
    DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateName));
    DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteInUse));
}

/// <summary>
/// Construct a <see cref="CLPStudyTopicDetail"/> instance.
/// </summary>
public CLPStudyTopicDetail()
{
    LookupCache.Populate();
    DocManagementCache.Populate();
    CLPCache.Populate();
}
#endregion

#region accessors

/// <summary>
/// Get the study topic.
/// </summary>
public CLPStudyTopic StudyTopic { get { return studyTopic; } }
#endregion

#region filename handling
/// <summary>
/// Return the default file name for saving.
/// </summary>
public string DefaultFileName()
{
    // For example, a topic name root followed by an underscore, today's date as eight digits
    // (yyyyMMdd) and ".xml".
    string fileName = CLPUtilities.MakeValidFileRoot(studyTopic.Name) + "_" + System.DateTime.Today.ToString(DATE_FORMAT) + "." + "xml";
    // Without a remembered export directory, the bare file name is returned.
    if (CLPCache.DefaultStudyTopicExportDirectory != null && CLPCache.DefaultStudyTopicExportDirectory != string.Empty)
    {
        fileName = Path.Combine(CLPCache.DefaultStudyTopicExportDirectory, fileName);
    }
    return fileName;
}
#endregion

#region existing study topic list handling
/// <summary>
/// Load a study topic.
/// </summary>
[DatabaseCommand("symetro.clp_pix_CLPStudyTopicDetail_Load")]
public bool Load(IIDEntity iidEntity)
{
    bool loaded = false;

    // Load it.
    if (iidEntity != null && iidEntity.ID > 0)
    {   // Load an existing study topic.
        IDbCommand dbCommand = createDatabaseCommandFromAttribute();
        // Existing topics have a positive ID; the stored procedure returns the topic and its
        // children in one DataSet, from which the entity is built.
        dbCommand.CommandType = CommandType.StoredProcedure;
        addCommandParameter(dbCommand, "@study_topic_id", iidEntity.ID);

        DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(dbCommand);
        // Change flags are cleared after construction so that the freshly loaded values count as
        // unchanged and Changed() reports false.
        studyTopic = new CLPStudyTopic(dataSet);
        studyTopic.ClearChangeFlags();

        loaded = true;
    }
    else if (iidEntity != null && iidEntity.ID < 0)
    {   // Create a fresh new study topic.
        studyTopic = new CLPStudyTopic();
        studyTopic.DesiredLessonPeriods = 1;
        studyTopic.Active = true;
        studyTopic.ClearChangeFlags();

        loaded = true;
    }

    // A null entity or an ID of zero loads nothing, but studyTopic is still replaced with an empty
    // instance, so later calls never see null.
    if (!loaded)
    {
        studyTopic = new CLPStudyTopic();
    }

    return loaded;
}
#endregion

#region populate further
/// <summary>
/// Ensure that a <see cref="CLPLessonPlan"/> is populated further.
/// </summary>
private void ensureLessonPlanPopulatedFurther(CLPLessonPlan lessonPlan)
{
    // A plan already at full load level is skipped, which avoids a database round trip.
    if (lessonPlan.LoadLevel == CLPLessonPlanLoadLevel.Full)
    {
        return;
    }

    CLPLessonPlan[] lessonPlans = { lessonPlan };
    populateFurther(lessonPlans);
}

/// <summary>
/// Ensure that the <see cref="CLPLessonPlan"/> instances in <see cref="studyTopic"/> are populated further.
/// </summary>
private void ensureLessonPlansPopulatedFurther()
{
    ArrayList lessonPlansToPopulate = new ArrayList();
    foreach (CLPLessonPlan lessonPlan in studyTopic.LessonPlans.Value)
    {
        if (lessonPlan.LoadLevel != CLPLessonPlanLoadLevel.Full)
        {
            lessonPlansToPopulate.Add(lessonPlan);
        }
    }
    // With nothing to populate, no command is sent at all.
    if (lessonPlansToPopulate.Count == 0)
    {
        return;
    }

    CLPLessonPlan[] lessonPlans = (CLPLessonPlan[])lessonPlansToPopulate.ToArray(typeof(CLPLessonPlan));
    populateFurther(lessonPlans);
}

/// <summary>
/// Retrieve data sets from which the given <see cref="CLPLessonPlan"/> instances can be further populated from and further populate them from thos data sets.
/// </summary>
[DatabaseCommand("symetro.clp_pix_CLPStudyTopicDetail_PopulateFurther")]
private void populateFurther(CLPLessonPlan[] lessonPlans)
{
    IDbCommand dbCommand = createDatabaseCommandFromAttribute();
    dbCommand.CommandType = CommandType.StoredProcedure;

    addCommandParameter(dbCommand, "@lesson_plan_ids_XML", getLessonPlanIDLoadXMLContent(lessonPlans));

    DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(dbCommand);

    // The procedure returns TABLE_COUNT_PER tables per lesson plan, in the order the plans were
    // sent in the XML parameter. For example, the third plan (index 2) reads tables 8 to 11, with
    // its lesson plan table at 8 and its learning styles at 11.
    int offset = 0;
    foreach (CLPLessonPlan lessonPlan in lessonPlans)
    {
        DataTable lessonPlanTable          = dataSet.Tables[offset + TABLE_LESSON_PLAN_OFFSET];
        DataTable notesDocumentsTable      = dataSet.Tables[offset + TABLE_NOTES_DOCUMENTS_OFFSET];
        DataTable learningObjectivesTable  = dataSet.Tables[offset + TABLE_LEARNING_OBJECTIVES_OFFSET];
        DataTable learningStylesTable      = dataSet.Tables[offset + TABLE_LEARNING_STYLES_OFFSET];

        // The relations link the plan row to its learning objective and learning style rows, so
        // PopulateFurther can walk the child rows of its own plan.
        DataRelation lessonPlanLearningObjectiveDataRelation = new DataRelation("LessonPlanLearningObjectiveDataRelation", lessonPlanTable.Columns["lesson_plan_id"], learningObjectivesTable.Columns["lesson_plan_id"]);
        dataSet.Relations.Add(lessonPlanLearningObjectiveDataRelation);

        DataRelation lessonPlanLearningStyleDataRelation       = new DataRelation("LessonPlanLearningStyleDataRelation",       lessonPlanTable.Columns["lesson_plan_id"], learningStylesTable.Columns["lesson_plan_id"]);
        dataSet.Relations.Add(lessonPlanLearningStyleDataRelation);

        lessonPlan.PopulateFurther(lessonPlanTable,
                                   notesDocumentsTable,
                                   lessonPlanLearningObjectiveDataRelation,
                                   lessonPlanLearningStyleDataRelation,
                                   studyTopic);

        // Both relations are removed before the next plan is read, because the next pass adds
        // relations with the same names to the same DataSet.
        dataSet.Relations.Remove(lessonPlanLearningObjectiveDataRelation);
        dataSet.Relations.Remove(lessonPlanLearningStyleDataRelation);

        // The offset moves by a whole block of tables, so every plan's tables must be present even
        // when they hold no rows.
        offset += TABLE_COUNT_PER;
    }
}

/// <summary>
/// Get an XML content string from given populate further parameters.
/// </summary>
private string getLessonPlanIDLoadXMLContent(CLPLessonPlan[] lessonPlans)
{
    // Each plan adds its own ID row, and the column names come from CLPLessonPlan, so the rows and
    // the columns in the XML agree.
    DatabaseXMLParameter databaseXMLParameter = new DatabaseXMLParameter();
    foreach (CLPLessonPlan lessonPlan in lessonPlans)
    {
        lessonPlan.BuildLessonPlanIDLoadXML(databaseXMLParameter);
    }
    return databaseXMLParameter.XMLContent(CLPLessonPlan.GetLessonPlanIDLoadXMLColumnNames());
}
#endregion

#region documents
/// <summary>
/// Collect the <see cref="SymetroDocument"/>s associated with the <see cref="CLPStudyTopic"/> and its <see cref="CLPLessonPlan"/>s.
/// </summary>
public Documents CollectStudyTopicDocuments()
{
    Documents documents = new Documents();
    documents.AddRange(studyTopic.Documents);
    foreach (CLPLessonPlan lessonPlan in studyTopic.LessonPlans.Value)
    {
        documents.AddRange(lessonPlan.Documents);
    }

    return documents;
}

/// <summary>
/// Upload the 
/// <see cref="Document"/> instances in the query.
/// </summary>
/// <param name="documents">
/// Query documents.
/// </param>
/// <returns>
/// Return true if the upload was successful; otherwise, return false.
/// </returns>
private bool uploadDocuments(Documents documents)
{
    return DocumentManagement.UploadDocuments(documents);
}
#endregion

#region save
/// <summary>
/// Save a new or existing <see cref="studyTopic"/>.
/// </summary>
[DatabaseCommand("symetro.clp_pix_CLPStudyTopicDetail_Save")]
public bool Save()
{
    bool saved = false;

    // Nothing is uploaded or written unless the session is editable, the user holds edit
    // permission, and the topic validates.
    if (!ReadOnly  &&  CanEdit   &&  Valid())
    {
        // Upload the document binaries.
        Documents documents = CollectStudyTopicDocuments();
        // Document binaries are uploaded before the database save, so a failed upload stops the
        // save and the database never records documents whose binaries are not stored.
        if (!uploadDocuments(documents))
        {
            string errorMessage = Cache.UserInterfaceLabel("There was an error uploading documents!");
            studyTopic.ValidationErrors.Add(new ValidationError(errorMessage, string.Empty, null));
        }
        else
        {
            // Save the study topic.
            IDbCommand dbCommand = createDatabaseCommandFromAttribute();
            dbCommand.CommandType = CommandType.StoredProcedure;
            addCommandParameter(dbCommand, "@study_topic_id",          studyTopic.StudyTopicIDAttribute);
            addCommandParameter(dbCommand, "@short_name",              studyTopic.ShortNameAttribute);
            addCommandParameter(dbCommand, "@name",                    studyTopic.NameAttribute);
            addCommandParameter(dbCommand, "@overview",                studyTopic.OverviewAttribute);
            addCommandParameter(dbCommand, "@desired_lesson_periods",  studyTopic.DesiredLessonPeriodsAttribute);
            addCommandParameter(dbCommand, "@active",                  studyTopic.ActiveAttribute);
            addCommandParameter(dbCommand, "@content_template_id",     studyTopic.ContentTemplateAttribute);
            addCommandParameter(dbCommand, "@evaluation_template_id",  studyTopic.EvaluationTemplateAttribute);
            addCommandParameter(dbCommand, "@observation_template_id", studyTopic.ObservationTemplateAttribute);
            addCommandParameter(dbCommand, "@report_text",             studyTopic.ReportTextAttribute);

            addCommandParameter(dbCommand, "@subject_times_XML",                     studyTopic.SubjectTimes.GetStudyTopicSubjectTimesSaveXMLContent());
            addCommandParameter(dbCommand, "@ncyears_XML",                           studyTopic.GetStudyTopicNCYearsSaveXMLContent());
            addCommandParameter(dbCommand, "@pos_requirements_XML",                  studyTopic.PoSRequirements.GetStudyTopicPoSRequirementsSaveXMLContent());
            addCommandParameter(dbCommand, "@learning_objectives_XML",               studyTopic.LearningObjectives.GetStudyTopicLearningObjectivesSaveXMLContent());
            // The same collected documents that were uploaded are also passed to the save as XML,
            // covering the topic's own documents and those of every lesson plan.
            addCommandParameter(dbCommand, "@note_documents_XML",                    documents.GetSaveXMLContent());

            addCommandParameter(dbCommand, "@lesson_plans_XML",                       studyTopic.LessonPlans.GetLessonPlansSaveXMLContent());
            addCommandParameter(dbCommand, "@lesson_plan_learning_objectives_XML",   studyTopic.LessonPlans.GetLearningObjectivesSaveXMLContent());
            addCommandParameter(dbCommand, "@lesson_plan_learning_styles_XML",       studyTopic.LessonPlans.GetLearningStylesSaveXMLContent());

            // Starts as null; it only receives a value if the save returns a message row, and a
            // null value later means no message is raised.
            BoolAttribute anyNonAutoAstacs = new BoolAttribute(InformationDomainEnum.None);

            try
            {
                using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
                {
                    DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(dbCommand);

                    // The commit comes before the topic is rebuilt from the returned DataSet, so
                    // the in-memory topic reflects committed data.
                    databaseTransaction.Commit();

                    // The topic is replaced by what the procedure returns, which picks up the IDs
                    // assigned to new items, and its change flags are then cleared.
                    studyTopic = new CLPStudyTopic(dataSet);
                    studyTopic.ClearChangeFlags();

                    // The message table sits at a fixed index in the save result, and only its
                    // first row is read.
                    DataTable messageTable = dataSet.Tables[TABLE_MESSAGE];
                    if (messageTable.Rows.Count > 0)
                    {
                        DataRow messageRow = messageTable.Rows[0];
                        SqlBinding.BindAttribute(messageRow, "any_non_auto_astacs", anyNonAutoAstacs);
                    }

                    saved = true;
                }
            }
            catch (DatabaseExceptionDuplicateName databaseException)
            {
                studyTopic.ValidationErrors.Add(new ValidationError(databaseException.Message, string.Empty, null));
            }
            catch (DatabaseExceptionDeleteInUse databaseException)
            {
                studyTopic.ValidationErrors.Add(new ValidationError(databaseException.Message, string.Empty, null));
            }

            // The warning is raised only after a successful save, and only when the procedure
            // reported true.
            if (saved && !anyNonAutoAstacs.IsNull && anyNonAutoAstacs.Value)
            {
                onStudyTopicSaveMessage(MSG_ANY_NON_AUTO_ASTACS);
            }
        }
    }

    return saved;
}


/// <summary>
/// Download the 
/// <see cref="Document"/> instances in the query.
/// </summary>
/// <param name="documents">
/// Query documents.
/// </param>
/// <returns>
/// Return true if the download was successful; otherwise, return false.
/// </returns>
private bool downloadDocuments(Documents documents, DocumentBinarys documentBinarys)
{
    DocumentServers documentServers = new DocumentServers();

    // If the document servers cannot be reached, nothing is downloaded and the caller treats this
    // as a failure.
    if (!documentServers.Ping())
    {
        return false;
    }

    foreach (Document document in documents)
    {
        // Documents with an empty attachment name have no binary and are left out of
        // documentBinarys.
        if (document.AttachmentName.Length > 0)
        {
            byte[] result = documentServers.Download(document.AttachmentName);
            documentBinarys.Add(document.ID, result);
        }
    }
    return true;
}
#endregion

#region undo
/// <summary>
/// Undo changes made, returning to the previously saved state (when existing), or to a fresh new state (when new).
/// </summary>
public bool Undo()
{
    bool undone = false;

    if (studyTopic != null)
    {
        // A topic that has never been saved cannot be reloaded, so its changes are undone in
        // memory instead.
        if (studyTopic.StudyTopicID < 0)
        {
            studyTopic.UndoChanges();
            undone = true;
        }
        else
        {
            // A saved topic is reloaded from the database, which throws away every unsaved edit,
            // including edits to child items.
            undone = Load(studyTopic);
        }
    }

    return undone;
}
#endregion

#region export
/// <summary>
/// Export a <see cref="CLPStudyTopic"/> as a Study Topic XML file.
/// </summary>
public void Export(string fileName)
{
    try
    {
        // The export needs fully loaded lesson plans, so any that are only partly loaded are
        // filled in first.
        ensureLessonPlansPopulatedFurther();

        Documents documents = CollectStudyTopicDocuments();
        DocumentBinarys documentBinarys = new DocumentBinarys();
        if (!downloadDocuments(documents, documentBinarys))
        {
            throw new XmlException(MSG_EXCEPT_DOCUMENT_DOWNLOAD_FAILURE);
        }

        XmlDocument xmlDocument = CLPXmlSchema.CreateNewSTDocument();

        studyTopic.BuildStudyTopicsExportXML(xmlDocument, documentBinarys);

        // The document is checked against the schema before it is written, so an invalid file
        // never reaches disk.
        if (!CLPUtilities.XML.ValidateXMLDocument(xmlDocument))
        {
            throw new XmlException("Schema validation failure.");
        }

        xmlDocument.Save(fileName);

        // The directory is remembered only after a successful save, and DefaultFileName uses it
        // next time.
        CLPCache.SetDefaultStudyTopicExportDirectory(Path.GetDirectoryName(fileName));
    }
    catch (SystemException caught)
    {
        onStudyTopicExportException(caught);
    }
}
#endregion

#region study topic elements' value handling

#region validation
/// <summary>
/// Check that the <see cref="CLPStudyTopic"/> is valid.
/// </summary>
public bool Valid()
{
    return (studyTopic != null) && studyTopic.Valid();
}

/// <summary>
/// Check whether the <see cref="CLPStudyTopic"/> has any changes.
/// </summary>
public bool Changed()
{
    return (studyTopic != null) && studyTopic.Changed();
}

/// <summary>
/// Clear all the change indicator flags.
/// </summary>
public void ClearChangeFlags()
{
    if (studyTopic != null)
    {
        studyTopic.ClearChangeFlags();
    }
}
#endregion

#region study topic manipulation methods
/// <summary>
/// Get the <see cref="CLPKeyStage"/> of the first <see cref="CLPNCYear"/> in the <see cref="CLPStudyTopic"/>.
/// </summary>
public CLPKeyStage GetFirstKeyStage()
{
    CLPNCYear firstNCYear = GetFirstNCYear();
    if (firstNCYear == null)
    {
        return null;
    }
    return firstNCYear.KeyStage;
}

/// <summary>
/// Get the first <see cref="CLPNCYear"/> in the <see cref="CLPStudyTopic"/>.
/// </summary>
public CLPNCYear GetFirstNCYear()
{
    if (studyTopic == null)
    {
        return null;
    }

    if (studyTopic.NCYears.Count <= 0)
    {
        return null;
    }

    return studyTopic.NCYears.ItemByIndex(0) as CLPNCYear;
}
#endregion
#region subject time
/// <summary>
/// Return a fresh new <see cref="CLPStudyTopicSubjectTime"/> instance.
/// </summary>
public CLPStudyTopicSubjectTime CreateNewSubjectTime()
{
    CLPStudyTopicSubjectTime subjectTime = new CLPStudyTopicSubjectTime(studyTopic.StudyTopicID);
    subjectTime.Time = 0;
    // The first subject time that is not deleted becomes the main one, so a topic always gains a
    // main subject as soon as it has any.
    subjectTime.Main = (studyTopic.SubjectTimes.UndeletedCount == 0);
    subjectTime.ClearChangeFlags();
    // The status is set after ClearChangeFlags, so the item still counts as new when saved.
    subjectTime.Status = CLPStatusEnum.MarkedAsNew;
    return subjectTime;
}

/// <summary>
/// Add a new <see cref="CLPStudyTopicSubjectTime"/> instance to the <see cref="CLPStudyTopic"/> that is associated with the session.
/// </summary> 
public void AddSubjectTime(CLPStudyTopicSubjectTime subjectTime)
{
    studyTopic.SubjectTimes.Add(subjectTime);
}
/// <summary>
/// Update an existing <see cref="CLPStudyTopicSubjectTime"/> instance with new value.
/// </summary>
/// <param name="existingSubjectTime">
/// The existing <see cref="CLPStudyTopicSubjectTime"/> instance.
/// </param>
/// <param name="newSubjectTime">
/// The new <see cref="CLPStudyTopicSubjectTime"/> instance.
/// </param>
public void UpdateSubjectTime(CLPStudyTopicSubjectTime existingSubjectTime, CLPStudyTopicSubjectTime newSubjectTime)
{
    existingSubjectTime.Assign(newSubjectTime);
    if (existingSubjectTime.Status == CLPStatusEnum.ModifiedSinceLastSave)
    {
        existingSubjectTime.Status = CLPStatusEnum.NotModifiedSinceLastSave;
    }
}

/// <summary>
/// Delete a <see cref="CLPStudyTopicSubjectTime"/> instance.
/// </summary>
public void DeleteSubjectTime(CLPStudyTopicSubjectTime subjectTime)
{
    // A new item was never saved, so it is dropped from the list; saved items stay in the list,
    // marked so the save can delete them.
    if (subjectTime.Status == CLPStatusEnum.MarkedAsNew)
    {
        studyTopic.SubjectTimes.Remove(subjectTime);
    }
    else
    {
        subjectTime.Status = CLPStatusEnum.MarkedAsDeleted;
    }
}

/// <summary>
/// Set the main <see cref="CLPStudyTopicSubjectTime"/> instance.
/// </summary>
public void SetMain(CLPStudyTopicSubjectTime subjectTime)
{
    // A null subject time, or one that is already main, leaves the set untouched.
    if (subjectTime == null  ||  subjectTime.Main)
    {
        return;
    }

    // This loop clears the first main subject time that is not deleted and then stops, which
    // relies on at most one being marked main.
    foreach (CLPStudyTopicSubjectTime localsubjectTime in studyTopic.SubjectTimes.Value)
    {
        if (localsubjectTime.Status != CLPStatusEnum.MarkedAsDeleted && localsubjectTime.Main)
        {
            if (localsubjectTime.Status == CLPStatusEnum.ModifiedSinceLastSave)
            {
                localsubjectTime.Status = CLPStatusEnum.NotModifiedSinceLastSave;
            }
            localsubjectTime.Main = false;
            break;
        }
    }

    subjectTime.Main = true;
    if (subjectTime.Status == CLPStatusEnum.ModifiedSinceLastSave)
    {
        subjectTime.Status = CLPStatusEnum.NotModifiedSinceLastSave;
    }
}

/// <summary>
/// Get the main subject.
/// </summary>
/// <returns>
/// The main subject.
/// </returns>
public CLPSubjectSummary GetMainSubject()
{
    if (studyTopic == null)
    {
        return null;
    }

    return studyTopic.SubjectTimes.MainSubject;
}
#endregion

#region PoS Requirements
/// <summary>
/// Add a set of new <see cref="CLPStudyTopicPoSRequirement"/> instances.
/// </summary>
public void AddPoSRequirements(CLPPoSRequirements posRequirements)
{
    foreach (CLPPoSRequirement posRequirement in posRequirements)
    {
        // A requirement that is already present is skipped, so adding the same set twice creates
        // no duplicates.
        CLPStudyTopicPoSRequirement studyTopicPoSRequirement = studyTopic.PoSRequirements.ItemByPoSRequirementID(posRequirement.PoSRequirementID);
        if (studyTopicPoSRequirement == null)
        {
            studyTopicPoSRequirement = new CLPStudyTopicPoSRequirement(studyTopic.StudyTopicID);
            studyTopicPoSRequirement.PoSRequirement = posRequirement;
            studyTopic.PoSRequirements.Add(studyTopicPoSRequirement);
        }
    }
}

/// <summary>
/// Remove a <see cref="CLPStudyTopicPoSRequirement"/> instance.
/// </summary>
public void RemovePoSRequirement(CLPPoSRequirement posRequirement)
{
    CLPStudyTopicPoSRequirement studyTopicPoSRequirement = studyTopic.PoSRequirements.ItemByPoSRequirementID(posRequirement.PoSRequirementID);
    if (studyTopicPoSRequirement != null)
    {
        studyTopic.PoSRequirements.Remove(studyTopicPoSRequirement);
    }
}

/// <summary>
/// Remove a hierarchy of <see cref="CLPStudyTopicPoSRequirement"/> instances.
/// </summary>
public void RemovePoSRequirements(CLPPoSHeading posHeading)
{
    // The recursion is depth first: child headings are cleared before the heading's own
    // requirements.
    foreach (CLPPoSHeading localPoSHeading in posHeading.PoSHeadings)
    {
        RemovePoSRequirements(localPoSHeading);
    }

    foreach (CLPPoSRequirement posRequment in posHeading.PoSRequirements)
    {
        RemovePoSRequirement(posRequment);
    }
}

/// <summary>
/// Remove a hierarchy of <see cref="CLPStudyTopicPoSRequirement"/> instances.
/// </summary>
public void RemovePoSRequirements(CLPProgrammeOfStudy programmeOfStudy)
{
    foreach (CLPPoSHeading posHeading in programmeOfStudy.PoSHeadings)
    {
        RemovePoSRequirements(posHeading);
    }
}
#endregion

#region learning objectives
/// <summary>
/// Add a set of new <see cref="CLPStudyTopicLearningObjective"/> instances.
/// </summary>
public void AddLearningObjectives(CLPLearningObjectives learningObjectives)
{
    foreach (CLPLearningObjective learningObjective in learningObjectives)
    {
        // A learning objective that is already present is skipped, so adding it again creates no
        // duplicate.
        CLPStudyTopicLearningObjective studyTopicLearningObjective = studyTopic.LearningObjectives.ItemByLearningObjectiveID(learningObjective.LearningObjectiveID);
        if (studyTopicLearningObjective == null)
        {
            studyTopicLearningObjective = new CLPStudyTopicLearningObjective(studyTopic.StudyTopicID);
            studyTopicLearningObjective.LearningObjective = learningObjective;
            studyTopic.LearningObjectives.Add(studyTopicLearningObjective);
        }
    }
}

/// <summary>
/// Remove a <see cref="CLPStudyTopicLearningObjective"/> instance.
/// </summary>
public void RemoveLearningObjective(CLPLearningObjective learningObjective)
{
    CLPStudyTopicLearningObjective studyTopicLearningObjective = studyTopic.LearningObjectives.ItemByLearningObjectiveID(learningObjective.LearningObjectiveID);
    if (studyTopicLearningObjective != null)
    {
        studyTopic.LearningObjectives.Remove(studyTopicLearningObjective);
        // Lesson plans refer to the topic's learning objective by its study-topic ID, so every
        // plan's reference is removed too.
        foreach (CLPLessonPlan localLessonPlan in studyTopic.LessonPlans.Value)
        {
            CLPStudyTopicLearningObjective somethingWrong = localLessonPlan.LearningObjectives.ItemByID(studyTopicLearningObjective.StudyTopicLearningObjectiveID) as CLPStudyTopicLearningObjective;
            if (somethingWrong != null)
            {
                localLessonPlan.LearningObjectives.Remove(somethingWrong);
            }
        }
    }
}

/// <summary>
/// Remove a hierarchy of <see cref="CLPStudyTopicLearningObjective"/> instances.
/// </summary>
public void RemoveLearningObjectives(CLPStrategyHeading strategyHeading)
{
    // The recursion is depth first: child strategy headings are handled before the heading's own
    // objectives.
    foreach (CLPStrategyHeading localStrategyHeading in strategyHeading.StrategyHeadings)
    {
        RemoveLearningObjectives(localStrategyHeading);
    }
    foreach (CLPLearningObjective learningObjective in strategyHeading.LearningObjectives)
    {
        RemoveLearningObjective(learningObjective);
    }
}

/// <summary>
/// Remove a hierarchy of <see cref="CLPStudyTopicLearningObjective"/> instances.
/// </summary>
public void RemoveLearningObjectives(CLPTeachingStrategy teachingStrategy)
{
    foreach (CLPStrategyHeading strategyHeading in teachingStrategy.StrategyHeadings)
    {
        RemoveLearningObjectives(strategyHeading);
    }
}
#endregion

#region lesson plan methods 
/// <summary>
/// Return a fresh new <see cref="CLPLessonPlan"/> instance.
/// </summary>
public CLPLessonPlan CreateNewLessonPlan()
{
    CLPLessonPlan lessonPlan = new CLPLessonPlan(studyTopic.StudyTopicID);
    // New plans take the next display order, so they appear after the existing ones.
    lessonPlan.DisplayOrder = studyTopic.LessonPlans.NextDisplayOrder;
    lessonPlan.Active = true;
    lessonPlan.Default = false;
    lessonPlan.LessonPeriods = 1;
    // The author is set only when the logged-on user has an employee record.
    if (CLPCache.InEmployeeTable)
    {
        lessonPlan.Author.Assign(CLPCache.LoggedOnUser);
    }
    lessonPlan.ClearChangeFlags();
    lessonPlan.Status = CLPStatusEnum.MarkedAsNew;
    // A new plan has no database rows to fetch, so it is marked fully loaded to stop
    // populateFurther from querying for it.
    lessonPlan.LoadLevel = CLPLessonPlanLoadLevel.Full;
    return lessonPlan;
}
/// <summary>
/// Return a fresh new <see cref="CLPLessonPlan"/> instance that is a copy of an existing <see cref="CLPLessonPlan"/> instance.
/// </summary>
public CLPLessonPlan CopyExistingLessonPlan(CLPLessonPlan existingLessonPlan)
{
    // The source plan must be fully loaded, or Assign would copy only the partial data.
    ensureLessonPlanPopulatedFurther(existingLessonPlan);
    string loggorPostfix = " (" + CLPCache.LoggedOnUser.Initials + ")";

    CLPLessonPlan lessonPlan = new CLPLessonPlan();
    // The new instance's own ID is captured before Assign overwrites it with the source plan's ID,
    // and then restored.
    int lessonPlanID = lessonPlan.LessonPlanID;
    lessonPlan.Assign(existingLessonPlan);
    lessonPlan.LessonPlanIDAttribute.Value = lessonPlanID;

    lessonPlan.DisplayOrder = studyTopic.LessonPlans.NextDisplayOrder;
    // The user's initials are appended and the result is truncated to the title's maximum length.
    lessonPlan.Title = CLPUtilities.ConcatAndTruncate(null, lessonPlan.Title, loggorPostfix, lessonPlan.TitleAttribute.MaxLength);

    lessonPlan.Active = true;
    lessonPlan.Default = false;
    lessonPlan.Author.Assign((CLPCache.InEmployeeTable) ? CLPCache.LoggedOnUser : new CLPEmployeeSummary());

    // The dates are cleared so that the copy carries no creation or update time from the source
    // plan.
    lessonPlan.CreationDateAttribute.IsNull = true;
    lessonPlan.UpdateDateAttribute.IsNull = true;

    // The count is read before Clear, so the note states how many documents were left out.
    if (lessonPlan.Documents.Count > 0)
    {
        // The original documents are not copied: replace them with a single placeholder document that tells the user so.
        Document document = ((IDocumentLinkedEntity)lessonPlan).CreateNewDocument();
        document.Summary  = MSG_NOTES_DOCUMENTS_NOT_COPIED_SUMMARY;
        document.Note     = string.Format(MSG_NOTES_DOCUMENTS_NOT_COPIED_NOTE, lessonPlan.Documents.Count);
        lessonPlan.Documents.Clear();
        lessonPlan.Documents.Add(document);
    }

    // The copy is made editable even when the source was read-only.
    lessonPlan.SetAttributesReadOnly(false);

    lessonPlan.ClearChangeFlags();
    lessonPlan.Status = CLPStatusEnum.MarkedAsNew;
    lessonPlan.LoadLevel = CLPLessonPlanLoadLevel.Full;
    return lessonPlan;
}

/// <summary>
/// Add a new <see cref="CLPLessonPlan"/> instance to the <see cref="CLPStudyTopic"/> that is associated with the session.
/// </summary>
public void AddLessonPlan(CLPLessonPlan lessonPlan)
{
    studyTopic.LessonPlans.Add(lessonPlan);
}

/// <summary>
/// Update an existing <see cref="CLPLessonPlan"/> instance with new value.
/// </summary>
public void UpdateLessonPlan(CLPLessonPlan existingLessonPlan, CLPLessonPlan newLessonPlan)
{
    existingLessonPlan.Assign(newLessonPlan);
    if (existingLessonPlan.Status == CLPStatusEnum.ModifiedSinceLastSave)
    {
        existingLessonPlan.Status = CLPStatusEnum.NotModifiedSinceLastSave;
    }
}

/// <summary>
/// Delete a <see cref="CLPLessonPlan"/> instance.
/// </summary>
public void DeleteLessonPlan(CLPLessonPlan lessonPlan)
{
    if (lessonPlan.Status == CLPStatusEnum.MarkedAsNew)
    {
        studyTopic.LessonPlans.Remove(lessonPlan);
    }
    else
    {
        lessonPlan.Status = CLPStatusEnum.MarkedAsDeleted;
    }
}

/// <summary>
/// Swap a lesson plans' <see cref="CLPLessonPlan.LessonPlanID"/>, <see cref="CLPLessonPlan.Default"/> and <see cref="CLPLessonPlan.DisplayOrder"/> with those of another <see cref="CLPLessonPlan"/> instance.
/// </summary>
public void SwapLessonPlans(CLPLessonPlan existingLessonPlan, CLPLessonPlan otherLessonPlan)
{
    // The display orders are exchanged first, so the copy taken below already carries the swapped
    // order.
    int displayOrder = existingLessonPlan.DisplayOrder;
    existingLessonPlan.DisplayOrder = otherLessonPlan.DisplayOrder;
    otherLessonPlan.DisplayOrder = displayOrder;

    // A copy of the existing plan is taken before either Assign, so its values survive being
    // overwritten by the other plan.
    CLPLessonPlan newLessonPlan = new CLPLessonPlan(existingLessonPlan);
    existingLessonPlan.Assign(otherLessonPlan);
    otherLessonPlan.Assign(newLessonPlan);

    if (existingLessonPlan.Status == CLPStatusEnum.ModifiedSinceLastSave)
    {
        existingLessonPlan.Status = CLPStatusEnum.NotModifiedSinceLastSave;
    }
    if (otherLessonPlan.Status == CLPStatusEnum.ModifiedSinceLastSave)
    {
        otherLessonPlan.Status = CLPStatusEnum.NotModifiedSinceLastSave;
    }
}
#endregion
#endregion
    }
    #endregion
}
