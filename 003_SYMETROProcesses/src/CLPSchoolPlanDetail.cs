using System;
using System.Data;
using SYMETRO.Entities;
using DatabaseCommandCreator;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Process class for CLPSchoolPlanDetail
	/// </summary>
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.Forbidden)]
    public sealed class CLPSchoolPlanDetail : AbstractProcess
    {
		#region Constants
		
		private const string MSG_ERROR_OVERLAPPED_APPLIED_STUDY_TOPIC = "Some Applied Study Topics are overlapped.";
        private const string MSG_ERROR_AT_LEAST_X_ITEMS = "Teaching Plan must contain at least {0} item(s).";
		private const string DATE_FORMAT = "yyyyMMdd";

		#endregion

		#region Instance Variables

		private CLPSchoolPlan schoolPlan;
		private DateTime referenceDate;

		#endregion

		#region Delegates and Events

		/// <summary>
		/// Event associated with the SchoolPlanUpdated method.
		/// </summary>
		public event CLPSchoolPlanUpdatedEventHandler SchoolPlanUpdated;

		/// <summary>
		/// Handles the firing of the SchoolPlanUpdated method.
		/// </summary>
		/// <param name="args">Parameters to accompany the SchoolPlanUpdated method.</param>
		private void onSchoolPlanUpdated(EventArgs args)
		{
			if (this.SchoolPlanUpdated != null)
				SchoolPlanUpdated(this, args);
		}

		/// <summary>
		/// Event associated with the SchoolPlanReload method.
		/// </summary>
		public event CLPSchoolPlanReloadEventHandler SchoolPlanReload;

		/// <summary>
		/// Handles the firing of the SchoolPlanReload method.
		/// </summary>
		/// <param name="args">Parameters to accompany the SchoolPlanReload method.</param>
		private void onSchoolPlanReload(EventArgs args)
		{
			if(this.SchoolPlanReload != null)
				SchoolPlanReload(this, args);
		}

		#endregion
			
		#region Class Methods & constructors

		static CLPSchoolPlanDetail()
		{
			//register the custom exceptions/relationships
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateName));	
		}

		/// <summary>
		/// Constructor
		/// </summary>
        public CLPSchoolPlanDetail()
		{
			CLPCache.Populate();

            this.referenceDate = CLPCache.DefaultReferenceDate;
		}

		/// <summary>
		/// Dispose of the process
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();
		}

        /// <summary>
        /// Get the full path for the default export file name
        /// </summary>
        /// <returns></returns>
        public string DefaultFileName()
		{
            // The name is made file-safe and stamped with today's date. For plan "Y7", this gives
            // "Y7_20240101_Print.xml", placed in the export directory when one is configured.
            string fileName = CLPUtilities.MakeValidFileRoot(this.schoolPlan.Name) + "_" + DateTime.Today.ToString(DATE_FORMAT) + "_Print" + "." + "xml";

            if (CLPCache.DefaultSchoolPlanExportDirectory != null && CLPCache.DefaultSchoolPlanExportDirectory != string.Empty)
				fileName = Path.Combine(CLPCache.DefaultSchoolPlanExportDirectory, fileName);

			return fileName;
		}

		#endregion
		
		#region Functions & Methods

		public CLPSchoolPlan SchoolPlan{get{return this.schoolPlan;}}
		public DateTime ReferenceDate{get{return this.referenceDate;}set{this.referenceDate = value;}}

		public bool CanEdit
		{
			get 
			{
				string process = "CLPSchoolPlan-Edit";
                return Cache.ProcessAvailable(process) && !Cache.ProcessReadOnly(process);
			}
		}

        /// <summary>
        /// Load the entity via the id
        /// </summary>
        /// <param name="iidEntity">Entity containing the id to load</param>
        /// <returns>Whether the load was successful</returns>
        [DatabaseCommand("symetro.clp_pix_CLPSchoolPlanDetail_Load")]
		[MethodImpl(MethodImplOptions.NoInlining)]
        public bool Load(IIDEntity iidEntity)
		{
			bool blnTransactionCompleted = false;

			if (iidEntity != null && iidEntity.ID > 0)
			{
				//build the database command
				IDbCommand command = createDatabaseCommandFromAttribute();
				command.CommandType = CommandType.StoredProcedure;
				addCommandParameter(command, "@school_plan_id", iidEntity.ID);

				DataSet resultDataSet = Cache.CurrentDatabase.RetrieveDataSet(command);
                this.schoolPlan = new CLPSchoolPlan(resultDataSet);

				// Flags are cleared before the reference date is adjusted. The adjustment changes
				// only process and cache state, not the plan.
				this.schoolPlan.ClearChangeFlags();
				this.AdjustReferenceDate();

				blnTransactionCompleted = true;
			}
			else if (iidEntity != null && iidEntity.ID < 0)
			{
				this.schoolPlan = new CLPSchoolPlan();

				this.schoolPlan.AcademicYear = CLPCache.AcademicYears.ItemCurrent();
                this.schoolPlan.Status = CLPCache.SchoolPlanStatuses.ItemByCode(CLPSchoolPlanStatus.DRAFT_CODE) as CLPSchoolPlanStatus;

				foreach (CLPSubjectSummary subject in CLPCache.Subjects)
				{
					foreach (CLPPlanningCohortSummary planningCohort in CLPCache.PlanningCohorts)
					{
						if(subject.Active && subject.Default && planningCohort.Active && planningCohort.Default && subject.NCYears.Intersects(planningCohort.NCYears))
						{
							this.schoolPlan.SubjectPlanningCohorts.Add(this.createNewSubjectPlanningCohort(planningCohort, subject));
						}
					}
				}

				// Change flags are cleared so that the seeded defaults do not count as unsaved
				// edits.
				this.schoolPlan.ClearChangeFlags();
                this.AdjustReferenceDate();
                blnTransactionCompleted = true;
			}

			// Zero or a null entity leaves an empty plan in place, so SchoolPlan is not left null
			// after a failed load.
			if (!blnTransactionCompleted)
			{
                this.schoolPlan = new CLPSchoolPlan();
			}

			return blnTransactionCompleted;
		}

        /// <summary>
        /// Copy the entity via the id
        /// </summary>
        /// <param name="iidEntity">Entity containing the id to load</param>
        /// <returns>Whether the copy was successful</returns>
        [DatabaseCommand("symetro.clp_pix_CLPSchoolPlanDetail_Load")]
		[MethodImpl(MethodImplOptions.NoInlining)]
        public bool Copy(IIDEntity iidEntity)
		{
			bool blnTransactionCompleted = false;

			if (iidEntity != null && iidEntity.ID > 0)
			{
				//build the database command
				IDbCommand command = createDatabaseCommandFromAttribute();
				command.CommandType = CommandType.StoredProcedure;
				addCommandParameter(command, "@school_plan_id", iidEntity.ID);

				DataSet resultDataSet = Cache.CurrentDatabase.RetrieveDataSet(command);
                CLPSchoolPlan sourceSchoolPlan = new CLPSchoolPlan(resultDataSet);

                // The copy is a new unsaved plan. The name is not copied and the status is reset
                // to draft, so the copy has to be named before it can be saved under a unique
                // name.
                this.schoolPlan = new CLPSchoolPlan();

                this.schoolPlan.Description = sourceSchoolPlan.Description;
                this.schoolPlan.AcademicYear = sourceSchoolPlan.AcademicYear;

                this.schoolPlan.Status = CLPCache.SchoolPlanStatuses.ItemByCode(CLPSchoolPlanStatus.DRAFT_CODE) as CLPSchoolPlanStatus;

				foreach (CLPSubjectPlanningCohort sourceSubjectPlanningCohort in sourceSchoolPlan.SubjectPlanningCohorts.Value)
				{
					CLPSubjectPlanningCohort subjectPlanningCohort;

					subjectPlanningCohort = this.createNewSubjectPlanningCohort(sourceSubjectPlanningCohort.PlanningCohort, sourceSubjectPlanningCohort.Subject);
					subjectPlanningCohort.LessonPeriodsPerWeek = sourceSubjectPlanningCohort.LessonPeriodsPerWeek;

					this.schoolPlan.SubjectPlanningCohorts.Add(subjectPlanningCohort);

					foreach (CLPAppliedStudyTopic sourceAppliedStudyTopic in sourceSubjectPlanningCohort.AppliedStudyTopics)
					{
						CLPAppliedStudyTopic appliedStudyTopic;
						int appliedStudyTopicID;

						// Each copied topic gets a fresh identity from its new parent before
						// Assign. The ID is saved beforehand and restored afterwards, because
						// Assign overwrites it with the source's ID, and the topic is re-pointed
						// at the new cohort. It is marked New so that it is inserted and not
						// treated as an update of the source.
						appliedStudyTopic = new CLPAppliedStudyTopic(subjectPlanningCohort.SubjectPlanningCohortID, this.schoolPlan.AcademicYear);

						appliedStudyTopicID = appliedStudyTopic.AppliedStudyTopicID;

						appliedStudyTopic.Assign(sourceAppliedStudyTopic);

						appliedStudyTopic.AppliedStudyTopicIDAttribute.Value = appliedStudyTopicID;

						appliedStudyTopic.SubjectPlanningCohortIDAttribute.Value = subjectPlanningCohort.SubjectPlanningCohortID;
						appliedStudyTopic.Status = CLPStatusEnum.New;

						subjectPlanningCohort.AppliedStudyTopics.Add(appliedStudyTopic);
					}
				}

				this.schoolPlan.ClearChangeFlags();

				blnTransactionCompleted = true;
			}

			return blnTransactionCompleted;
		}

        /// <summary>
        /// Save the entity, via overwrite, modification or insert as needed
        /// </summary>
        /// <returns>Whether the save was successful</returns>
        [DatabaseCommand("symetro.clp_pix_CLPSchoolPlanDetail_Save")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Save()
		{
			bool blnTransactionCompleted = false;

			// Saving needs an editable process, edit rights and a valid plan. Otherwise false is
			// returned and nothing is sent.
			if (!this.ReadOnly && CanEdit && this.Valid())
			{
				IDbCommand command;

				//build the database command
				command = createDatabaseCommandFromAttribute();
				command.CommandType = CommandType.StoredProcedure;

				addCommandParameter(command, "@school_plan_id", this.schoolPlan.SchoolPlanIDAttribute);
				addCommandParameter(command, "@name", this.schoolPlan.NameAttribute);
                addCommandParameter(command, "@description", this.schoolPlan.DescriptionAttribute);
                addCommandParameter(command, "@academic_year_id ", this.schoolPlan.AcademicYearAttribute);
				addCommandParameter(command, "@school_plan_status_id", this.schoolPlan.StatusAttribute);
				// The child entries, topics and classes are sent as XML in the same call, so the
				// whole plan is written by one procedure in one transaction.
				addCommandParameter(command, "@subject_planning_cohort_XML", this.schoolPlan.SubjectPlanningCohorts.GetSubjectPlanningCohortsSaveXMLContent());
                addCommandParameter(command, "@applied_study_topic_XML", this.schoolPlan.SubjectPlanningCohorts.GetAppliedStudyTopicsSaveXMLContent());
                addCommandParameter(command, "@assigned_class_XML", this.schoolPlan.SubjectPlanningCohorts.GetAssignedClassesSaveXMLContent());

				try
				{
                    using (DatabaseTransaction transaction = new DatabaseTransaction())
					{
						DataSet resultDataSet;

						//save the data and retrieve the identity (incase of an insert)
						resultDataSet = Cache.CurrentDatabase.RetrieveDataSet(command);

						//data changed - commit
						transaction.Commit();

						// The plan is rebuilt from the procedure's result, so that
						// database-assigned IDs replace the negative ones used for new rows.
						this.schoolPlan = new CLPSchoolPlan(resultDataSet);
						this.schoolPlan.ClearChangeFlags();

						blnTransactionCompleted = true;
					}
				}
				//in case two items try to save the same name
				catch (DatabaseExceptionDuplicateName exception)
				{
					//add the error to the validation list
                    this.schoolPlan.ValidationErrors.Add(new ValidationError(exception.Message, "", null));
				}
			}

			return blnTransactionCompleted;
		}

		/// <summary>
		/// Undo any changes made to the active object
		/// </summary>
		/// <returns>Whether the undo was successful</returns>
		public bool Undo()
		{
			bool blnTransactionCompleted = false;

			if (this.schoolPlan != null)
			{
				// An unsaved plan has no database row to reload from, so its in-memory changes are
				// undone. A saved plan is reloaded instead.
				if (this.schoolPlan.SchoolPlanID < 0)
				{
					this.schoolPlan.UndoChanges();
					blnTransactionCompleted = true;
				}
				else
				{
					//reload to clear the changes
					blnTransactionCompleted = this.Load(this.schoolPlan);
				}
			}

			return blnTransactionCompleted;
		}

        /// <summary>
        /// Adjusts the reference date to make sure it falls within the current academic year of the plan
        /// </summary>
        /// <returns>Whether the date was adjusted</returns>
        public bool AdjustReferenceDate()
		{
            // With no plan or year, nothing can be compared, so the date is left as it is.
            if (this.schoolPlan == null || this.schoolPlan.AcademicYear == null)
                return false;

            // The date is clamped to the plan's year. For a year from 1 Sep to 31 Aug, a date of
            // 15 Jul in the previous year becomes 1 Sep. The cache records the new date and asks
            // for a prompt so the user sees the change.
            if (this.referenceDate < this.schoolPlan.AcademicYear.StartDate)
			{
                this.referenceDate = this.schoolPlan.AcademicYear.StartDate;

				CLPCache.LastChosenReferenceDate = this.referenceDate;
				CLPCache.ReferenceDatePromptRequired = true;

				return true;
			}
            else if (this.referenceDate > this.schoolPlan.AcademicYear.EndDate)
			{
                this.referenceDate = this.schoolPlan.AcademicYear.EndDate;

				CLPCache.LastChosenReferenceDate = this.referenceDate;
				CLPCache.ReferenceDatePromptRequired = true;

				return true;
			}

			return false;
		}

		/// <summary>
		/// returns if the active entity validates
		/// </summary>
        /// <returns>Whether it validates</returns>
		public bool Valid()
		{
            return this.schoolPlan != null && this.schoolPlan.Valid();
		}

		/// <summary>
		/// returns if the active entity has been changed
		/// </summary>
        /// <returns>Whether it has been changed</returns>
		public bool Changed()
		{
            return this.schoolPlan != null && this.schoolPlan.Changed();
		}

        /// <summary>
        /// Create a new subject planning cohort
        /// </summary>
        /// <returns>The new subject planning cohort</returns>
		public CLPSubjectPlanningCohort CreateNewSubjectPlanningCohort()
		{
			return this.createNewSubjectPlanningCohort(null, null);
		}

		private CLPSubjectPlanningCohort createNewSubjectPlanningCohort(CLPPlanningCohortSummary planningCohort, CLPSubjectSummary subject)
		{
			CLPSubjectPlanningCohort subjectPlanningCohort;

			subjectPlanningCohort = new CLPSubjectPlanningCohort(this.schoolPlan.SchoolPlanID);
			subjectPlanningCohort.PlanningCohort = planningCohort;
			subjectPlanningCohort.Subject = subject;
			subjectPlanningCohort.LessonPeriodsPerWeek = CLPSubjectPlanningCohort.DEFAULT_LESSON_PERIODS_PER_WEEK;
			// New entries are placed after the existing ones. Flags are cleared first so that the
			// New status set afterwards is not overwritten.
			subjectPlanningCohort.DisplayOrder = this.schoolPlan.SubjectPlanningCohorts.NextDisplayOrder;

			subjectPlanningCohort.ClearChangeFlags();
			subjectPlanningCohort.Status = CLPStatusEnum.New;

			return subjectPlanningCohort;
		}

        /// <summary>
        /// Add a subject planning cohort
        /// </summary>
        /// <param name="subjectPlanningCohort">The subject planning cohort to add</param>
		public void AddSubjectPlanningCohort(CLPSubjectPlanningCohort subjectPlanningCohort)
		{
			this.schoolPlan.SubjectPlanningCohorts.Add(subjectPlanningCohort);
		}

        /// <summary>
        /// Update a subject planning cohort
        /// </summary>
        /// <param name="existingSubjectPlanningCohort">The exist subject planning cohort</param>
        /// <param name="newSubjectPlanningCohort">The replacements subject planning cohort</param>
		public void UpdateSubjectPlanningCohort(CLPSubjectPlanningCohort existingSubjectPlanningCohort, CLPSubjectPlanningCohort newSubjectPlanningCohort)
		{
			existingSubjectPlanningCohort.Assign(newSubjectPlanningCohort);
			// Only unchanged entries are promoted to Modified. New or Deleted entries keep their
			// status so the save still treats them correctly.
			if(existingSubjectPlanningCohort.Status == CLPStatusEnum.None)
			{
				existingSubjectPlanningCohort.Status = CLPStatusEnum.Modified;
			}
		}

        /// <summary>
        /// Delete a subject planning cohort
        /// </summary>
        /// <param name="subjectPlanningCohort">The subject planning cohort to delete</param>
		public void DeleteSubjectPlanningCohort(CLPSubjectPlanningCohort subjectPlanningCohort)
		{
			// An entry that was never saved is dropped from the list outright. A saved one is only
			// flagged Deleted, so that the save XML can tell the database to remove it.
			if(subjectPlanningCohort.Status == CLPStatusEnum.New)
			{
				this.schoolPlan.SubjectPlanningCohorts.Remove(subjectPlanningCohort);
			}
			else
			{
				subjectPlanningCohort.Status = CLPStatusEnum.Deleted;
			}

			// Deleting closes the gap in the ordering. Every live entry after the removed one
			// moves up by one, so orders 1,2,3,4 with 2 deleted become 1,2,3. Unchanged entries
			// are flagged Modified so the new order is saved.
			foreach (CLPSubjectPlanningCohort item in this.schoolPlan.SubjectPlanningCohorts.Value)
			{
				if (item.Status != CLPStatusEnum.Deleted && item.DisplayOrder > subjectPlanningCohort.DisplayOrder)
				{
					item.DisplayOrder--;
					if (item.Status == CLPStatusEnum.None)
					{
						item.Status = CLPStatusEnum.Modified;
					}
				}
			}
		}

        /// <summary>
        /// Swap the ordering of two subject planning cohorts
        /// </summary>
        /// <param name="existingSubjectPlanningCohort">The first subject planning cohort</param>
        /// <param name="otherSubjectPlanningCohort">The second subject planning cohort</param>
		public void SwapSubjectPlanningCohorts(CLPSubjectPlanningCohort existingSubjectPlanningCohort, CLPSubjectPlanningCohort otherSubjectPlanningCohort)
		{
			int displayOrder = existingSubjectPlanningCohort.DisplayOrder;

			existingSubjectPlanningCohort.DisplayOrder = otherSubjectPlanningCohort.DisplayOrder;
			otherSubjectPlanningCohort.DisplayOrder = displayOrder;

			// The display orders are swapped first and a snapshot of the first entry is taken
			// after that. Each Assign then carries the other entry's already-swapped order. The
			// net effect is that the two objects exchange their content while each keeps its
			// original position in the ordering.
			CLPSubjectPlanningCohort tempSubjectPlanningCohort = new CLPSubjectPlanningCohort(existingSubjectPlanningCohort);

			existingSubjectPlanningCohort.Assign(otherSubjectPlanningCohort);
			otherSubjectPlanningCohort.Assign(tempSubjectPlanningCohort);

			if (existingSubjectPlanningCohort.Status == CLPStatusEnum.None)
			{
				existingSubjectPlanningCohort.Status = CLPStatusEnum.Modified;
			}
			if (otherSubjectPlanningCohort.Status == CLPStatusEnum.None)
			{
				otherSubjectPlanningCohort.Status = CLPStatusEnum.Modified;
			}
		}

        /// <summary>
        /// Export the school plan to XML
        /// </summary>
        /// <param name="printMode">Whether it's in print mode</param>
        /// <param name="fileName">The full filename to export to</param>
        /// <returns>Whether the export was successful</returns>
		public bool Export(bool printMode, string fileName)
		{
            bool transactionCompleted = false;

			return transactionCompleted;
		}
		#endregion
    }
}
