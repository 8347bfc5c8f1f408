using System;
using System.Data;
using System.Runtime.CompilerServices;
using DatabaseCommandCreator;
using SYMETRO.Entities;
using BaseInterfaces;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Manages details of an individual CLP Subject Cohort Plan record.
	/// </summary>
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.ThirdParty)]
	public sealed class CLPSubjectCohortPlanDetail : AbstractProcess
	{
		#region Fields (2)

		private CLPSchoolPlan schoolPlan;
		private DateTime referenceDate;

		#endregion Fields 

		#region Properties (6)

		/// <summary>
		/// Gets the CLP School Plan.
		/// </summary>
		public CLPSchoolPlan SchoolPlan { get { return schoolPlan; } }

		/// <summary>
		/// Gets the CLP Subject Plan.
		/// </summary>
		public CLPSubjectPlan SubjectPlan { get { return schoolPlan as CLPSubjectPlan; } }

		/// <summary>
		/// Gets the CLP Cohort Plan.
		/// </summary>
		public CLPCohortPlan CohortPlan { get { return schoolPlan as CLPCohortPlan; } }

		/// <summary>
		/// Gets the second IIDEntity.
		/// </summary>
		public IIDEntity SecondIIDEntity
		{
			get
			{
				// Reports the plan's other key, a subject or a cohort, so Undo can call Load with
				// the same pair it was first loaded with.
				if (schoolPlan is CLPSubjectPlan)
					return SubjectPlan.Subject;
				else if (schoolPlan is CLPCohortPlan)
					return CohortPlan.PlanningCohort;
				else
					return null;
			}
		}
			
		/// <summary>
		/// Gets and sets the reference date.
		/// </summary>
		public DateTime ReferenceDate
		{
			get { return referenceDate; }
			set { referenceDate = value; }
		}

		/// <summary>
		/// Gets the can edit flag.
		/// </summary>
		public bool CanEdit
		{
			get 
			{ 
				// check process
				string process = "CLPAppliedStudyTopic-Edit";
				// Editing needs the applied study topic edit process to be both available and
				// writable; Save checks this as well as ReadOnly.
				return Cache.ProcessAvailable(process) && !Cache.ProcessReadOnly(process);
			}
		}

		#endregion Properties 

		#region Contructor (1)

		/// <summary>
		/// Constructor.
		/// </summary>
		public CLPSubjectCohortPlanDetail()
		{
			CLPCache.Populate();

			// setup default reference date
			referenceDate = CLPCache.DefaultReferenceDate;
		}

		#endregion Constructor 

		#region Public Methods (11)

		/// <summary>
		/// Perform any clean up here. The base class will dispose any objects we create here.
		/// </summary>
		public new void Dispose()
		{
			// call base method
			base.Dispose();
		}

		/// <summary>
		/// Loads the CLP SubjectCohort plan.
		/// </summary>
		/// <param name="firstIIDEntity">Either a subject or cohort summary.</param>
		/// <param name="secondIIDEntity">Either a cohort or subject summary.</param>
		/// <returns>The results of the load.</returns>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectCohortPlanDetail_Load_ByCohort", ID = "Cohort")]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectCohortPlanDetail_Load_BySubject", ID = "Subject")]
		public bool Load(IIDEntity firstIIDEntity, IIDEntity secondIIDEntity)
		{
			// returned result
			bool isLoaded = false;

			// check validity of iid entities
			if (firstIIDEntity != null && firstIIDEntity.ID > 0 && secondIIDEntity != null && secondIIDEntity.ID > 0)
			{
				// The type of the second entity picks the procedure: a subject summary loads a
				// subject plan, a cohort summary loads a cohort plan. Any other type falls through
				// to an empty plan.
				if (secondIIDEntity is CLPSubjectSummary)
				{
					// create subject command from attribute
					IDbCommand cmdSubject = createDatabaseCommandFromAttribute("Subject");
					cmdSubject.CommandType = CommandType.StoredProcedure;
					DatabaseCommandCreator.addCommandParameter(cmdSubject, "@school_plan_id", firstIIDEntity.ID);
					DatabaseCommandCreator.addCommandParameter(cmdSubject, "@subject_code_id", secondIIDEntity.ID);

					// retrieve results
					DataSet ds = Cache.CurrentDatabase.RetrieveDataSet(cmdSubject);
					schoolPlan = new CLPSubjectPlan(ds);

					// clear changed flags
					schoolPlan.ClearChangeFlags();

					// adjust reference date
					AdjustReferenceDate();

					// passed
					isLoaded = true;

				}
				else
					if (secondIIDEntity is CLPPlanningCohortSummary)
				{
					// create cohort command from attribute
					IDbCommand cmdCohort = createDatabaseCommandFromAttribute("Cohort");
					cmdCohort.CommandType = CommandType.StoredProcedure;
					DatabaseCommandCreator.addCommandParameter(cmdCohort, "@school_plan_id", firstIIDEntity.ID);
					DatabaseCommandCreator.addCommandParameter(cmdCohort, "@planning_cohort_id", secondIIDEntity.ID);

					// retrieve results
					DataSet ds = Cache.CurrentDatabase.RetrieveDataSet(cmdCohort);
					schoolPlan = new CLPCohortPlan(ds);

					// clear changed flags
					schoolPlan.ClearChangeFlags();

					// adjust reference date
					AdjustReferenceDate();

					// passed
					isLoaded = true;
				}
			}

			// On any failed load the plan is replaced with an empty one instead of left null, so
			// later property reads never hit a null plan.
			if (!isLoaded)
			{
				// create empty school plan
				schoolPlan = new CLPSchoolPlan();
			}

			return isLoaded;
		}

		/// <summary>
		/// Save this CLP Cohort Plan.
		/// </summary>
		/// <returns>The results of the save.</returns>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectCohortPlanDetail_Save_BySubject", ID = "Subject")]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectCohortPlanDetail_Save_ByCohort", ID = "Cohort")]
		public bool Save()
		{
			// returned result
			bool isSaved = false;

			// Save is skipped unless the process is writable, the edit right is held and the plan
			// passes validation; a plain CLPSchoolPlan matches neither branch and is never saved.
			if (!ReadOnly && CanEdit && Valid())
			{
				// depends on whether subject plan or cohort plan
				if (schoolPlan is CLPSubjectPlan)
				{
					// create save command from attribute
					IDbCommand cmd = createDatabaseCommandFromAttribute("Subject");

					cmd.CommandType = CommandType.StoredProcedure;
					DatabaseCommandCreator.addCommandParameter(cmd, "@school_plan_id", schoolPlan.SchoolPlanIDAttribute);
					DatabaseCommandCreator.addCommandParameter(cmd, "@subject_code_id", ((CLPSubjectPlan)schoolPlan).Subject.SubjectCodeIDAttribute);
					DatabaseCommandCreator.addCommandParameter(cmd, "@subject_planning_cohort_XML", schoolPlan.SubjectPlanningCohorts.GetSubjectPlanningCohortsSaveXMLContent());
					DatabaseCommandCreator.addCommandParameter(cmd, "@applied_study_topic_XML", schoolPlan.SubjectPlanningCohorts.GetAppliedStudyTopicsSaveXMLContent());
					DatabaseCommandCreator.addCommandParameter(cmd, "@assigned_class_XML", schoolPlan.SubjectPlanningCohorts.GetAssignedClassesSaveXMLContent());

					// The plan is rebuilt from the data the save procedure returns, so IDs given
					// by the database replace the unsaved values.
					using (DatabaseTransaction transaction = new DatabaseTransaction())
					{
						// retreive results
						DataSet ds = Cache.CurrentDatabase.RetrieveDataSet(cmd);

						// commit transaction
						transaction.Commit();
				
						// reload
						schoolPlan = new CLPSubjectPlan(ds);

						// clear changed flags
						schoolPlan.ClearChangeFlags();

						// passed
						isSaved = true;
					}
				}
				else
					if (schoolPlan is CLPCohortPlan)
				{
					// create save command from attribute
					IDbCommand cmd = createDatabaseCommandFromAttribute("Cohort");
					cmd.CommandType = CommandType.StoredProcedure;
					DatabaseCommandCreator.addCommandParameter(cmd, "@school_plan_id", schoolPlan.SchoolPlanIDAttribute);
					DatabaseCommandCreator.addCommandParameter(cmd, "@planning_cohort_id", ((CLPCohortPlan)schoolPlan).PlanningCohort.PlanningCohortIDAttribute);
					DatabaseCommandCreator.addCommandParameter(cmd, "@subject_planning_cohort_XML", schoolPlan.SubjectPlanningCohorts.GetSubjectPlanningCohortsSaveXMLContent());
					DatabaseCommandCreator.addCommandParameter(cmd, "@applied_study_topic_XML", schoolPlan.SubjectPlanningCohorts.GetAppliedStudyTopicsSaveXMLContent());
					DatabaseCommandCreator.addCommandParameter(cmd, "@assigned_class_XML", schoolPlan.SubjectPlanningCohorts.GetAssignedClassesSaveXMLContent());

					using (DatabaseTransaction transaction = new DatabaseTransaction())
					{
						// retreive results
						DataSet ds = Cache.CurrentDatabase.RetrieveDataSet(cmd);

						// commit transaction
						transaction.Commit();

						// reload
						schoolPlan = new CLPCohortPlan(ds);

						// clear changed flags
						schoolPlan.ClearChangeFlags();

						// passed
						isSaved = true;
					}
				}
			}

			return isSaved;
		}

		/// <summary>
		/// Undo changes to this CLP School Plan.
		/// </summary>
		/// <returns>The results of the undo.</returns>
		public bool Undo()
		{
			// returned result
			bool isLoaded = false;

			// check validity of school plan
			if (schoolPlan != null)
			{
				// Undo reloads from the database, so any change not yet saved is lost. For an
				// empty plan the IDs are not positive and the reload yields another empty plan.
				isLoaded = Load(schoolPlan, SecondIIDEntity);
			}
			return isLoaded;
		}

		/// <summary>
		/// Adjusts the reference date to lie within the academic year of the school plan.
		/// </summary>
		/// <returns>The adjusted result.</returns>
		public bool AdjustReferenceDate()
		{
			// The date is clamped into the plan's academic year. For example, a year running
			// September to July with a reference date in August becomes the July end date.
			if (schoolPlan == null || schoolPlan.AcademicYear == null)
				return false;

			if (referenceDate < schoolPlan.AcademicYear.StartDate)
			{
				referenceDate = schoolPlan.AcademicYear.StartDate;
				// Any clamp records the new date and raises the prompt flag, so the user can be
				// told the date moved.
				CLPCache.LastChosenReferenceDate = referenceDate;
				CLPCache.ReferenceDatePromptRequired = true;

				return true;
			}
			else
				if (referenceDate > schoolPlan.AcademicYear.EndDate)
			{
				referenceDate = schoolPlan.AcademicYear.EndDate;
				CLPCache.LastChosenReferenceDate = referenceDate;
				CLPCache.ReferenceDatePromptRequired = true;

				return true;
			}

			// True only when the date was moved; a date already inside the year, or a missing plan
			// or year, returns false.
			return false;
		}

		/// <summary>
		/// Performs any validation and returns whether or not the subject is valid.
		/// </summary>
		/// <returns>True if the details are valid. False otherwise.</returns>
		public bool Valid()
		{
			return schoolPlan != null && schoolPlan.Valid();
		}

		/// <summary>
		/// Value changed flag.
		/// </summary>
		/// <returns>True if value changed, false otherwise</returns>
		public bool Changed()
		{
			return schoolPlan != null && schoolPlan.Changed();
		}

		/// <summary>
		/// Creates a new applied study topic.
		/// </summary>
		/// <returns>Created applied study topic.</returns>
		public CLPAppliedStudyTopic CreateNewAppliedStudyTopic(CLPSubjectPlanningCohort subjectPlanningCohort)
		{
			// create new
			CLPAppliedStudyTopic newItem = new CLPAppliedStudyTopic(subjectPlanningCohort.SubjectPlanningCohortID, schoolPlan.AcademicYear);

			// A new topic starts at the reference date with default periods, and its end date
			// follows from the cohort's lessons per week.
			newItem.AppliedLessonPeriods = CLPAppliedStudyTopic.DEFAULT_APPLIED_LESSON_PERIODS;
			// set start date = to reference date
			newItem.StartDate = referenceDate;
			newItem.AnyLessonsTaught = false;

			// calculate end date
			newItem.CalculateEndDate(subjectPlanningCohort.LessonPeriodsPerWeekAttribute);

			// clear changes flags
			newItem.ClearChangeFlags();

			// set status to new
			newItem.Status = CLPStatusEnum.New;

			// return
			return newItem;
		}

		/// <summary>
		/// Add new applied study topic to a subject planning cohort.
		/// </summary>
		/// <param name="subjectPlanningCohort">The subject planning cohort record.</param>
		/// <param name="appliedStudyTopic">The applied study topic record.</param>
		public void AddAppliedStudyTopic(CLPSubjectPlanningCohort subjectPlanningCohort, CLPAppliedStudyTopic appliedStudyTopic)
		{
			subjectPlanningCohort.AppliedStudyTopics.Add(appliedStudyTopic);

			// change status if required
			if (subjectPlanningCohort.Status == CLPStatusEnum.Unchanged)
				subjectPlanningCohort.Status = CLPStatusEnum.Existing;
		}

		/// <summary>
		/// Update an existing applied study topic.
		/// </summary>
		/// <param name="subjectPlanningCohort">The subject planning cohort record.</param>
		/// <param name="existingAppliedStudyTopic">The existing applied study topic record.</param>
		/// <param name="newAppliedStudyTopic">The new applied study topic record.</param>
		public void UpdateAppliedStudyTopic(CLPSubjectPlanningCohort subjectPlanningCohort, CLPAppliedStudyTopic existingAppliedStudyTopic, CLPAppliedStudyTopic newAppliedStudyTopic)
		{
			// assign 
			existingAppliedStudyTopic.Assign(newAppliedStudyTopic);

			// change status if required
			if (subjectPlanningCohort.Status == CLPStatusEnum.Unchanged)
				subjectPlanningCohort.Status = CLPStatusEnum.Existing;

			// change status if required
			if (existingAppliedStudyTopic.Status == CLPStatusEnum.Unchanged)
				existingAppliedStudyTopic.Status = CLPStatusEnum.Existing;
		}

		/// <summary>
		/// Delete an existing applied study topic.
		/// </summary>
		/// <param name="subjectPlanningCohort">The subject planning cohort record.</param>
		/// <param name="appliedStudyTopic">The applied study topic record.</param>
		public void DeleteAppliedStudyTopic(CLPSubjectPlanningCohort subjectPlanningCohort, CLPAppliedStudyTopic appliedStudyTopic)
		{
			// change status if required
			if (subjectPlanningCohort.Status == CLPStatusEnum.Unchanged)
				subjectPlanningCohort.Status = CLPStatusEnum.Existing;

			// A New topic was never stored, so it is dropped now; a stored one is only marked
			// Delete so that save can remove it.
			if (appliedStudyTopic.Status == CLPStatusEnum.New)
			{
				// actually delete it straight away
				subjectPlanningCohort.AppliedStudyTopics.Remove(appliedStudyTopic);
			}
			else
			{
				// set status to delete so that it is deleted on save
				appliedStudyTopic.Status = CLPStatusEnum.Delete;

				// don't remove from list because subject to cohort mappings might have been created
				// on save and the list needs to remain constant
			}
		}

		#endregion Public Methods 

		#region Events (2)

		/// <summary>
		/// Subject Cohort Plan Updated event.
		/// </summary>
		public event CLPSubjectCohortPlanUpdatedEventHandler SubjectCohortPlanUpdated;

		/// <summary>
		/// Calls the subject cohort plan updated delegate.
		/// </summary>
		/// <param name="args">Subject Cohort Plan Updated Event Args.</param>
		private void onSubjectCohortPlanUpdated(System.EventArgs args)
		{
			// only do if delegate is not null
			if (SubjectCohortPlanUpdated != null)
			{
				SubjectCohortPlanUpdated(this, args);
			}
		}

		/// <summary>
		/// Subject Cohort Plan Reload event.
		/// </summary>
		public event CLPSubjectCohortPlanReloadEventHandler SubjectCohortPlanReload;

		/// <summary>
		/// Calls the subject cohort plan reload delegate.
		/// </summary>
		/// <param name="args">Subject Cohort Plan Reload Event Args.</param>
		private void onSubjectCohortPlanReload(System.EventArgs args)
		{
			// only do if delegate is not null
			if (SubjectCohortPlanReload != null)
			{
				SubjectCohortPlanReload(this, args);
			}
		}

		#endregion Events 
	}
}
