/*
 * Loads, edits, validates and saves one applied lesson plan together with its lesson plan, study
 * topic assignment and class, and reports delivery-status changes after a save. Two constructors
 * take objects the caller already holds and only top them up through populateFurther, while Load,
 * LoadNextPrevious and Undo fetch the whole set by applied lesson plan ID and rebuild every field
 * in commonUseDataSet. Save uploads the collected documents, sends the edits as parameters and
 * XML, then rebuilds the fields from the tables the save returns. The fields are shared by all
 * these paths, so each reload replaces what the previous one set.
 */
using System.Collections.Generic;
using System.Data;
using DatabaseCommandCreator;
using SYMETRO.Entities;
using System.Runtime.CompilerServices;
using System;

namespace SYMETRO.Processes {
    [ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.NotPublished)]
    public sealed class CLPLessonPlanDetail : AbstractProcess {
        private const string MSG_DELIVERY_STATUS_FROM_TFH_TO_NT_T =
            "The \"Applied\" Lesson Plan with Delivery Status 'Teach From Here' has now been changed to:\r\n\r\n'{0}'";
        private const string MSG_DELIVERY_STATUS_FROM_NT_T_TO_TFH =
            "The original \"Applied\" Lesson Plan with Delivery Status 'Teach From Here' has now been changed to 'Taught':\r\n\r\n'{0}'";
        private const string MSG_DELIVERY_STATUS_FROM_TFH_TO_T_NO_MORE =
            "There are no more \"Applied\" Lesson Plans that can have a Delivery Status of 'Teach From Here'.";
        private const string MSG_DELIVERY_STATUS_FROM_TFH_TO_NT_LAST =
            "You cannot set the last remaining un-taught \"Applied\" Lesson Plan in the set for this Class to have a Delivery Status of 'Not Taught'.\r\n\r\nThis \"Applied\" Lesson Plan has had the Delivery Status reset back to 'Teach From Here'.";
        /// <summary>
        /// Message codes read from the save result's message_type column; Save maps 1 to 4 onto the
        /// four texts above, and any other code raises no event.
        /// </summary>
        private const int MESSAGE_TYPE_FROM_TFH_TO_NT_T = 1;
        private const int MESSAGE_TYPE_FROM_NT_T_TO_TFH = 2;
        private const int MESSAGE_TYPE_FROM_TFH_TO_T_NO_MORE = 3;
        private const int MESSAGE_TYPE_FROM_TFH_TO_NT_LAST = 4;
        /// <summary>
        /// Table positions in the populateFurther result set: indexes 0 to 3 are used for a plain
        /// lesson plan (four tables), and index 4 is added for an applied one (five tables).
        /// </summary>
        private const int TABLE_PF_LESSON_PLAN = 0;
        private const int TABLE_PF_NOTES_DOCUMENTS = 1;
        private const int TABLE_PF_LEARNING_OBJECTIVES = 2;
        private const int TABLE_PF_LEARNING_STYLES = 3;
        private const int TABLE_PF_APPLIED_LESSON_PLAN = 4;
        private const int TABLE_COUNT_PF_LP = 4;
        private const int TABLE_COUNT_PF_ALP = 5;
        /// <summary>
        /// Table positions in the load and save result sets: load reads indexes 0 to 12 (thirteen
        /// tables), and save reads the same layout plus index 13 (fourteen).
        /// </summary>
        private const int TABLE_APPLIED_STUDY_TOPIC_ASSIGNED_CLASS = 0;
        private const int TABLE_STUDY_TOPIC_SUBJECT_TIMES = 1;
        private const int TABLE_STUDY_TOPIC_NOTES_DOCUMENTS = 2;
        private const int TABLE_STUDY_TOPIC_LEARNING_OBJECTIVES = 3;
        private const int TABLE_APPLIED_LESSON_PLAN = 4;
        private const int TABLE_LESSON_PLAN = 5;
        private const int TABLE_LESSON_PLAN_NOTES_DOCUMENTS = 6;
        private const int TABLE_LESSON_PLAN_LEARNING_OBJECTIVES = 7;
        private const int TABLE_LESSON_PLAN_LEARNING_STYLES = 8;
        private const int TABLE_CLASS = 9;
        private const int TABLE_CLASS_NCYEARS = 10;
        private const int TABLE_SUPERVISORS = 11;
        private const int TABLE_EMPLOYEES = 12;
        private const int TABLE_DELIVERY_STATUS_CHANGE_MESSAGE = 13;
        private const int TABLE_COUNT_LOAD = 13;
        private const int TABLE_COUNT_SAVE = 14;


        /// <summary>
        /// Receives the delivery-status text built by Save; left unassigned, the message is
        /// dropped.
        /// </summary>
        public CLPLessonPlanSaveDeliveryStatusChangedDelegate LessonPlanDeliveryStatusChanged;
        ICLPStudyTopic studyTopic;
        CLPLessonPlan lessonPlan;
        CLPAppliedLessonPlan appliedLessonPlan;
        bool isEditable;
        DateTime referenceDate;
        CLPLessonPlanDeliverySummary lessonPlanDelivery;
        /// <summary>
        /// Underscore name because class is a keyword; exposed through the Class property.
        /// </summary>
        CLPClassSummary _class;
        /// <summary>
        /// Declared as the summary type, but commonUseDataSet stores the full
        /// CLPAppliedStudyTopicAssignedClass here, and Save casts back to that type.
        /// </summary>
        CLPAppliedStudyTopicAssignedClassSummary appliedStudyTopicAssignedClass;

        /// <summary>
        /// A permission check on the "CLPLessonPlan-Edit" process, independent of isEditable, which
        /// comes from the lesson plan itself: the process must be available and not read-only.
        /// </summary>
        public bool CanEdit {
            get {
                string processName = "CLPLessonPlan-Edit";

                return Cache.ProcessAvailable(processName) && !Cache.ProcessReadOnly(processName);
            }
        }
        public ValidationErrors ValidationErrors = new ValidationErrors();

        /// <summary>
        /// Null check so that a save with no subscriber still completes without an exception.
        /// </summary>
        private void onLessonPlanDeliveryStatusChanged(string message) {
            if (LessonPlanDeliveryStatusChanged != null) {
                LessonPlanDeliveryStatusChanged(message);
            }
        }
        /// <summary>
        /// Populates the lookup, document and CLP caches before any other constructor body runs,
        /// because every constructor chains here.
        /// </summary>
        public CLPLessonPlanDetail() {
            LookupCache.Populate();
            DocManagementCache.Populate();
            CLPCache.Populate();
        }
        /// <summary>
        /// Plain lesson plan path: no applied lesson plan, class or reference date is set, and
        /// populateFurther(false) loads only lesson-plan detail.
        /// </summary>
        public CLPLessonPlanDetail(CLPLessonPlan lessonPlan, ICLPStudyTopic studyTopic)
            : this() {
            this.studyTopic = studyTopic;
            this.lessonPlan = lessonPlan;
            this.isEditable = this.lessonPlan.IsEditable(this.studyTopic.SuperAuthor);
            populateFurther(false);
        }
        /// <summary>
        /// Chains through the private constructor so referenceDate is set after the caches are
        /// populated; populateFurther(true) then loads both the lesson plan and the applied lesson
        /// plan detail.
        /// </summary>
        public CLPLessonPlanDetail(CLPAppliedLessonPlan appliedLessonPlan, ICLPStudyTopic studyTopic, CLPClassSummary _class,
            CLPAppliedStudyTopicAssignedClassSummary appliedStudyTopicAssignedClass, DateTime referenceDate)
            : this(referenceDate) {
            this.studyTopic = studyTopic;
            this.lessonPlan = appliedLessonPlan.LessonPlan;
            this.appliedLessonPlan = appliedLessonPlan;
            this.appliedStudyTopicAssignedClass = appliedStudyTopicAssignedClass;
            this._class = _class;
            this.isEditable = this.lessonPlan.IsEditable(this.studyTopic.SuperAuthor);
            populateFurther(true);
        }
        private CLPLessonPlanDetail(DateTime referenceDate) : this() {
            this.referenceDate = referenceDate;
        }

        [DatabaseCommand("symetro.clp_pix_CLPLessonPlanDetail_PopulateFurther")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void populateFurther(bool applied) {
            IDbCommand dbCommand;
            if (!applied) {
                if (lessonPlan.LoadLevel == CLPLessonPlanLoadLevel.Further) {
                    return;
                }
                // The stored procedure name comes from the DatabaseCommand attribute on this
                // method; NoInlining keeps this method's frame distinct so the attribute can be
                // found.
                dbCommand = createDatabaseCommandFromAttribute();
                dbCommand.CommandType = CommandType.StoredProcedure;
                addCommandParameter(dbCommand, "@lesson_plan_id", lessonPlan.LessonPlanIDAttribute);
                DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(dbCommand, false);
                DataTable lessonPlanTable = dataSet.Tables[TABLE_PF_LESSON_PLAN];
                DataTable notesDocumentTable = dataSet.Tables[TABLE_PF_NOTES_DOCUMENTS];
                DataTable learningObjectiveTable = dataSet.Tables[TABLE_PF_LEARNING_OBJECTIVES];
                DataTable learningStyleTable = dataSet.Tables[TABLE_PF_LEARNING_STYLES];
                // DataRelation objects built with the default constructor create constraints, so
                // lesson_plan_id must be unique in the lesson plan table and every objective or
                // style row must match a lesson plan row, or Add throws.
                DataRelation learningObjectiveDataRelation = new DataRelation("LessonPlanLearningObjectiveDataRelation",
                    lessonPlanTable.Columns["lesson_plan_id"], learningObjectiveTable.Columns["lesson_plan_id"]);
                // Relations must belong to the DataSet before PopulateFurther uses them to walk
                // child rows.
                dataSet.Relations.Add(learningObjectiveDataRelation);
                DataRelation learningStyleDataRelation = new DataRelation("LessonPlanLearningStyleDataRelation",
                    lessonPlanTable.Columns["lesson_plan_id"], learningStyleTable.Columns["lesson_plan_id"]);
                dataSet.Relations.Add(learningStyleDataRelation);
                lessonPlan.PopulateFurther(lessonPlanTable, notesDocumentTable, learningObjectiveDataRelation,
                    learningStyleDataRelation, studyTopic);

            } else {//if applied
                // Returns only when both objects are fully loaded; if either is not, both are
                // reloaded from one call that takes both IDs.
                if (lessonPlan.LoadLevel == CLPLessonPlanLoadLevel.Further &&
                    appliedLessonPlan.LoadLevel == CLPLessonPlanLoadLevel.Further) {
                    return;
                }
                dbCommand = createDatabaseCommandFromAttribute();
                dbCommand.CommandType = CommandType.StoredProcedure;
                addCommandParameter(dbCommand, "@lesson_plan_id", lessonPlan.LessonPlanIDAttribute);
                addCommandParameter(dbCommand, "@applied_lesson_plan_id", appliedLessonPlan.AppliedLessonPlanIDAttribute);
                DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(dbCommand, false);
                DataTable lessonPlanTable = dataSet.Tables[TABLE_PF_LESSON_PLAN];
                DataTable notesDocumentTable = dataSet.Tables[TABLE_PF_NOTES_DOCUMENTS];
                DataTable learningObjectiveTable = dataSet.Tables[TABLE_PF_LEARNING_OBJECTIVES];
                DataTable learningStyleTable = dataSet.Tables[TABLE_PF_LEARNING_STYLES];
                DataTable appliedLessonPlanTable = dataSet.Tables[TABLE_PF_APPLIED_LESSON_PLAN];

                DataRelation learningObjectiveDataRelation = new DataRelation("LessonPlanLearningObjectiveDataRelation",
                    lessonPlanTable.Columns["lesson_plan_id"], learningObjectiveTable.Columns["lesson_plan_id"]);
                dataSet.Relations.Add(learningObjectiveDataRelation);
                DataRelation learningStyleDataRelation = new DataRelation("LessonPlanLearningStyleDataRelation",
                    lessonPlanTable.Columns["lesson_plan_id"], learningStyleTable.Columns["lesson_plan_id"]);
                dataSet.Relations.Add(learningStyleDataRelation);
                appliedLessonPlan.PopulateFurther(appliedLessonPlanTable, lessonPlanTable, notesDocumentTable, learningObjectiveDataRelation,
                    learningStyleDataRelation, studyTopic);
            }
        }
        public ICLPStudyTopic StudyTopic { get { return studyTopic; } }
        public CLPLessonPlan LessonPlan { get { return lessonPlan; } }
        public CLPAppliedLessonPlan AppliedLessonPlan { get { return appliedLessonPlan; } }
        public bool IsEditable { get { return isEditable; } }
        public DateTime ReferenceDate { get { return referenceDate; } }
        public CLPLessonPlanDeliverySummary LessonPlanDelivery { get { return lessonPlanDelivery; } }

        public CLPClassSummary Class { get { return _class; } }
        public CLPAppliedStudyTopicAssignedClassSummary AppliedStudyTopicAssignedClass { get { return appliedStudyTopicAssignedClass; } }

        /// <summary>
        /// Shared by load and Save: rebuilds every field from one result set. The assigned class
        /// object is created from the whole DataSet, becomes both appliedStudyTopicAssignedClass
        /// and studyTopic, and supplies the first applied lesson plan and its lesson plan.
        /// </summary>
        private void commonUseDataSet(DataSet dataSet) {
            DataTable lessonPlanTable = dataSet.Tables[TABLE_LESSON_PLAN];
            DataTable notesDocumentTable = dataSet.Tables[TABLE_LESSON_PLAN_NOTES_DOCUMENTS];
            DataTable learningObjectiveTable = dataSet.Tables[TABLE_LESSON_PLAN_LEARNING_OBJECTIVES];
            DataTable learningStyleTable = dataSet.Tables[TABLE_LESSON_PLAN_LEARNING_STYLES];
            DataTable applied_LessonPlanTable = dataSet.Tables[TABLE_APPLIED_LESSON_PLAN];

            DataRelation learningObjectiveDataRelation = new DataRelation("LessonPlanLearningObjectiveDataRelation",
                lessonPlanTable.Columns["lesson_plan_id"], learningObjectiveTable.Columns["lesson_plan_id"]);
            dataSet.Relations.Add(learningObjectiveDataRelation);
            DataRelation learningStyleDataRelation = new DataRelation("LessonPlanLearningStyleDataRelation",
                lessonPlanTable.Columns["lesson_plan_id"], learningStyleTable.Columns["lesson_plan_id"]);
            dataSet.Relations.Add(learningStyleDataRelation);

            CLPAppliedStudyTopicAssignedClass appliedStudyTopicAssignedClass =
                new CLPAppliedStudyTopicAssignedClass(dataSet);
            this.appliedStudyTopicAssignedClass = appliedStudyTopicAssignedClass;
            this.studyTopic = appliedStudyTopicAssignedClass;
            // The first applied lesson plan is taken as the one this detail shows, since the load
            // and save calls are each made for a single applied lesson plan ID.
            this.appliedLessonPlan = appliedStudyTopicAssignedClass.AppliedLessonPlans.ItemFirst();
            this.lessonPlan = this.appliedLessonPlan.LessonPlan;

            // Recomputed on every rebuild because studyTopic and lessonPlan were just replaced.
            this.isEditable = this.lessonPlan.IsEditable(this.studyTopic.SuperAuthor);
            this.appliedLessonPlan.PopulateFurther(applied_LessonPlanTable, lessonPlanTable, notesDocumentTable, learningObjectiveDataRelation,
                    learningStyleDataRelation, this.studyTopic);
            // Clears change flags after population so freshly loaded values do not count as edits
            // in Changed.
            this.appliedStudyTopicAssignedClass.ClearChangeFlags();

            // Set up class summary
            CLPEmployeeSummarys allSupervisors = new CLPEmployeeSummarys(dataSet.Tables[TABLE_EMPLOYEES]);
            // Built with createConstraints false, so year and supervisor rows are not forced to
            // match a class row and base_group_id is not required to be unique.
            DataRelation classNCYearsDataRelation = new DataRelation("ClassNCYearDataRelation"
                , dataSet.Tables[TABLE_CLASS].Columns["base_group_id"]
                , dataSet.Tables[TABLE_CLASS_NCYEARS].Columns["class_id"]
                , false);
            dataSet.Relations.Add(classNCYearsDataRelation);
            DataRelation classSupervisorsDataRelation = new DataRelation("ClassSupervisorDataRelation"
                , dataSet.Tables[TABLE_CLASS].Columns["base_group_id"]
                , dataSet.Tables[TABLE_SUPERVISORS].Columns["base_group_id"]
                , false);
            dataSet.Relations.Add(classSupervisorsDataRelation);
            // Only the first class row is used; if the class table is empty, Rows[0] throws.
            this._class = new CLPClassSummary(dataSet.Tables[TABLE_CLASS].Rows[0]
                , classNCYearsDataRelation
                , classSupervisorsDataRelation
                , allSupervisors);
        }
        public bool Load(CLPLessonPlanDeliverySummary lessonPlanDelivery, DateTime referenceDate) {
            bool blnLoaded = false;
            this.lessonPlanDelivery = lessonPlanDelivery;
            this.referenceDate = referenceDate;


            if (lessonPlanDelivery != null && lessonPlanDelivery.AppliedLessonPlanID > 0) {
                load(lessonPlanDelivery.AppliedLessonPlanID);
                blnLoaded = true;
            }

            if (!blnLoaded) {
                appliedStudyTopicAssignedClass = new CLPAppliedStudyTopicAssignedClassSummary();
                studyTopic = new CLPStudyTopic();
                lessonPlan = new CLPLessonPlan();
                lessonPlan.ClearChangeFlags();
                // The empty applied lesson plan uses ID 0 and wraps the empty lesson plan, and
                // both have their change flags cleared so Changed stays false.
                appliedLessonPlan = new CLPAppliedLessonPlan(0, lessonPlan);
                appliedLessonPlan.ClearChangeFlags();
                _class = new CLPClassSummary();
                // Editing is disabled while only placeholders are held.
                isEditable = false;
            }

            return blnLoaded;
        }

        /// <summary>
        /// Reuses the referenceDate from the last Load; an ID of 0 or less returns false and keeps
        /// the current state.
        /// </summary>
        public bool LoadNextPrevious(int appliedLessonPlanID) {
            bool blnLoaded = false;

            if (appliedLessonPlanID > 0) {
                load(appliedLessonPlanID);
                blnLoaded = true;
            }

            return blnLoaded;
        }

        [DatabaseCommand("symetro.clp_pix_CLPLessonPlanDetail_Load")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void load(int appliedLessonPlanID) {
            IDbCommand dbCommand = createDatabaseCommandFromAttribute();
            dbCommand.CommandType = CommandType.StoredProcedure;
            addCommandParameter(dbCommand, "@applied_lesson_plan_id", appliedLessonPlanID);
            addCommandParameter(dbCommand, "@effective_date", referenceDate);

            // Unlike populateFurther, this call does not pass false as the second argument.
            DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(dbCommand);

            commonUseDataSet(dataSet);
        }
        /// <summary>
        /// Combines the study topic's documents, followed by the lesson plan's, into one new
        /// collection; Save uploads this same collection and serialises it to XML.
        /// </summary>
        public Documents CollectStudyTopicDocuments() {
            Documents documents = new Documents();
            documents.AddRange(studyTopic.Documents);
            documents.AddRange(lessonPlan.Documents);

            return documents;
        }
        private bool uploadDocuments(Documents documents) {
            return DocumentManagement.UploadDocuments(documents);
        }

        [DatabaseCommand("symetro.clp_pix_CLPLessonPlanDetail_Save")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save() {
            bool blnSaved = false;

            if (base.ReadOnly == false) {
                if (this.Valid()) {
                    Documents studyTopicDocuments = this.CollectStudyTopicDocuments();
                    if (uploadDocuments(studyTopicDocuments) == false) {
                        string label = Cache.UserInterfaceLabel("There was an error uploading documents!");
                        this.LessonPlan.ValidationErrors.Add(new ValidationError(label, "", null));
                    } else {
                        IDbCommand dbCommand = createDatabaseCommandFromAttribute();
                        dbCommand.CommandType = CommandType.StoredProcedure;
                        addCommandParameter(dbCommand, "@applied_lesson_plan_id", this.appliedLessonPlan.AppliedLessonPlanIDAttribute);
                        // The save is dated today, not referenceDate, whichever date was used to
                        // load.
                        addCommandParameter(dbCommand, "@effective_date", DateTime.Today);
                        addCommandParameter(dbCommand, "@login_name", Cache.CurrentUser.Login);
                        addCommandParameter(dbCommand, "@delivery_status_id", appliedLessonPlan.DeliveryStatus.DeliveryStatusIDAttribute);
                        addCommandParameter(dbCommand, "@evaluation", this.appliedLessonPlan.EvaluationAttribute);
                        addCommandParameter(dbCommand, "@observation", this.appliedLessonPlan.ObservationAttribute);
                        // The cast needs the full object stored by commonUseDataSet; the plain
                        // summary created in Load's empty branch is not of this type and the cast
                        // would throw.
                        CLPAppliedStudyTopicAssignedClass appliedStudyTopicAssignedClass = (CLPAppliedStudyTopicAssignedClass)this.appliedStudyTopicAssignedClass;
                        if (this.lessonPlan.Changed()) {
                            // Status is set before the lesson plan XML below is generated, so the
                            // XML is built after the change.
                            this.lessonPlan.Status = CLPStatusEnum.Pending;
                        }
                        addCommandParameter(dbCommand, "@notes", appliedStudyTopicAssignedClass.NotesAttribute);
                        addCommandParameter(dbCommand, "@note_documents_XML", studyTopicDocuments.GetSaveXMLContent());
                        addCommandParameter(dbCommand, "@lesson_plans_XML", appliedStudyTopicAssignedClass.LessonPlans.GetLessonPlansSaveXMLContent());
                        addCommandParameter(dbCommand, "@lesson_plan_learning_objectives_XML",
                            appliedStudyTopicAssignedClass.LessonPlans.GetLearningObjectivesSaveXMLContent());
                        addCommandParameter(dbCommand, "@lesson_plan_learning_styles_XML",
                            appliedStudyTopicAssignedClass.LessonPlans.GetLearningStylesSaveXMLContent());

                        // These collect the optional delivery-status message; when the message
                        // table has no rows they are never bound.
                        IntegerAttribute messageTypeAtt = new IntegerAttribute();
                        StringAttribute lessonPlanTitleAtt = new StringAttribute(0, 100);

                        using (DatabaseTransaction transaction = new DatabaseTransaction()) {
                            DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(dbCommand);
                            // Commit runs before commonUseDataSet, so the save stays committed
                            // even if rebuilding the objects from the returned tables throws.
                            transaction.Commit();
                            this.commonUseDataSet(dataSet);

                            // Only the first row of the message table is read; any further rows
                            // are ignored.
                            DataTable deliveryStatusChangeMessageTable = dataSet.Tables[TABLE_DELIVERY_STATUS_CHANGE_MESSAGE];
                            if (deliveryStatusChangeMessageTable.Rows.Count > 0) {
                                DataRow deliveryStatusChangeMessageRow = deliveryStatusChangeMessageTable.Rows[0];
                                SqlBinding.BindAttribute(deliveryStatusChangeMessageRow, "message_type", messageTypeAtt);
                                SqlBinding.BindAttribute(deliveryStatusChangeMessageRow, "lesson_plan_title", lessonPlanTitleAtt);
                            }
                            blnSaved = true;
                        }

                        if (blnSaved && !messageTypeAtt.IsNull) {
                            string message;

                            // Example: code 1 with a bound title gives the first message with the
                            // title in place of {0}; codes 3 and 4 use fixed text, and an unknown
                            // code yields String.Empty, which raises no event.
                            switch (messageTypeAtt.Value) {
                                case MESSAGE_TYPE_FROM_TFH_TO_NT_T:
                                    message = String.Format(MSG_DELIVERY_STATUS_FROM_TFH_TO_NT_T, lessonPlanTitleAtt);
                                    break;
                                case MESSAGE_TYPE_FROM_NT_T_TO_TFH:
                                    message = String.Format(MSG_DELIVERY_STATUS_FROM_NT_T_TO_TFH, lessonPlanTitleAtt);
                                    break;
                                case MESSAGE_TYPE_FROM_TFH_TO_T_NO_MORE:
                                    message = MSG_DELIVERY_STATUS_FROM_TFH_TO_T_NO_MORE;
                                    break;
                                case MESSAGE_TYPE_FROM_TFH_TO_NT_LAST:
                                    message = MSG_DELIVERY_STATUS_FROM_TFH_TO_NT_LAST;
                                    break;
                                default:
                                    message = String.Empty;
                                    break;
                            }

                            if (message != String.Empty) {
                                this.onLessonPlanDeliveryStatusChanged(message);
                            }
                        }
                    }
                }
            }
            return blnSaved;
        }
        /// <summary>
        /// Undo rebuilds the detail from the database by the current applied lesson plan ID,
        /// dropping in-memory edits; it returns false when no applied lesson plan is held or its ID
        /// is 0 or less.
        /// </summary>
        public bool Undo() {
            bool blnUndone = false;

            if (this.appliedLessonPlan != null) {
                blnUndone = this.LoadNextPrevious(this.appliedLessonPlan.AppliedLessonPlanID);
            }

            return blnUndone;
        }
        /// <summary>
        /// Clears the list first, then asks each held object to validate and gathers its errors;
        /// null objects are skipped. The result is true only if none of them reported an error.
        /// </summary>
        public bool Valid() {
            this.ValidationErrors.Clear();
            
            if (this.lessonPlan != null) {
                this.lessonPlan.Valid();
                this.ValidationErrors.Add(this.lessonPlan.ValidationErrors);
            }
            if (this.appliedLessonPlan != null) {
                this.appliedLessonPlan.Valid();
                this.ValidationErrors.Add(this.appliedLessonPlan.ValidationErrors);
            }
            if (this.appliedStudyTopicAssignedClass != null) {
                this.appliedStudyTopicAssignedClass.Valid();
                this.ValidationErrors.Add(this.appliedStudyTopicAssignedClass.ValidationErrors);
            }
            return this.ValidationErrors.Count == 0;
        }
        /// <summary>
        /// Checks the lesson plan, the applied lesson plan, then the assigned class, and stops at
        /// the first that reports a change.
        /// </summary>
        public bool Changed() {
            if (this.lessonPlan != null && this.lessonPlan.Changed()) {
                return true;
            }
            if (this.appliedLessonPlan != null && this.appliedLessonPlan.Changed()) {
                return true;
            }
            if (this.appliedStudyTopicAssignedClass != null && this.appliedStudyTopicAssignedClass.Changed()) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Null-safe for every part, so it can be called before anything is loaded.
        /// </summary>
        public void ClearChangeFlags() {
            if (this.lessonPlan != null) {
                this.lessonPlan.ClearChangeFlags();
            }
            if (this.appliedLessonPlan != null) {
                this.appliedLessonPlan.ClearChangeFlags();
            }
            if (this.appliedStudyTopicAssignedClass != null) {
                this.appliedStudyTopicAssignedClass.ClearChangeFlags();
            }
        }
        /// <summary>
        /// Adds the study topic's own objective instance, and only when the lesson plan lacks that
        /// objective ID and the study topic has it; otherwise nothing changes.
        /// </summary>
        public void AddLearningObjective(CLPLearningObjective learningObjective) {
            CLPStudyTopicLearningObjective lessonPlanLearningObjective = this.lessonPlan.LearningObjectives.ItemByLearningObjectiveID(learningObjective.LearningObjectiveID);
            if (lessonPlanLearningObjective == null) {
                CLPStudyTopicLearningObjective studyTopicLearningObjective = this.studyTopic.LearningObjectives.ItemByLearningObjectiveID(learningObjective.LearningObjectiveID);
                if (studyTopicLearningObjective != null) {
                    this.LessonPlan.LearningObjectives.Add(studyTopicLearningObjective);
                }
            }
        }
        /// <summary>
        /// Matches by LearningObjectiveID and removes the lesson plan's own instance; an ID not on
        /// the lesson plan is ignored.
        /// </summary>
        public void RemoveLearningObjective(CLPLearningObjective learningObjective) {
            CLPStudyTopicLearningObjective lessonPlanLearningObjective = this.lessonPlan.LearningObjectives.ItemByLearningObjectiveID(learningObjective.LearningObjectiveID);
            if (lessonPlanLearningObjective != null) {
                this.LessonPlan.LearningObjectives.Remove(lessonPlanLearningObjective);
            }
        }
    }
}
