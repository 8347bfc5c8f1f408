using System;
using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Process for edit subject planning cohort detail.
	/// </summary>
	public sealed class EditCLPSubjectPlanningCohort : AbstractProcess
	{
		private CLPSubjectPlanningCohort    subjectPlanningCohort;
		private CLPSchoolPlan               schoolPlan;
		private DateTime                    referenceDate;

		#region Public properties

		/// <summary>
		/// SubjectPlanningCohort being edited
		/// </summary>
		public  CLPSubjectPlanningCohort SubjectPlanningCohort 
		{
			get
			{
				return subjectPlanningCohort;
			}
		}
		/// <summary>
		/// SchoolPlan being edited
		/// </summary>
		public  CLPSchoolPlan SchoolPlan 
		{
			get
			{
				return schoolPlan;
			}
		}
		/// <summary>
		/// Set to the start date of the class when loaded.
		/// </summary>
		public DateTime ReferenceDate
		{
			get { return referenceDate; }
		}
		/// <summary>
		/// True if the user can access this process
		/// </summary>
		public bool CanEdit
		{
			get
			{
				// Rights come from the school plan edit process, not from a cohort-specific one.
				string processID = "CLPSchoolPlan-Edit";
				return (Cache.ProcessAvailable(processID) && !Cache.ProcessReadOnly(processID));
			}
		}
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public EditCLPSubjectPlanningCohort(CLPSubjectPlanningCohort subjectPlanningCohort, CLPSchoolPlan schoolPlan, DateTime referenceDate) :
			base()
		{
			this.subjectPlanningCohort = subjectPlanningCohort;
			this.schoolPlan = schoolPlan;
			this.referenceDate = referenceDate;
		}
		#region Data access methods

		/// <summary>
		/// Get pastoral classes.
		/// </summary>
		/// <returns></returns>
		public CLPClassSummarys GetPastoralClasses()
		{
			CLPClassSummarys result = new CLPClassSummarys();

			CLPPlanningCohortSummary planningCohort = subjectPlanningCohort.PlanningCohort;
			CLPSubjectSummary subject = subjectPlanningCohort.Subject;
			// Without a planning cohort and a subject, the result is an empty list rather than
			// null.
			if (planningCohort != null && subject != null)
			{
				CLPNCYears nCYears = subjectPlanningCohort.NCYears;

				// get all classes willing to take it
				foreach (CLPClassSummary _class in SchoolPlan.Classes)
				{
					// A pastoral class qualifies if it shares at least one NC year with the
					// cohort. Subject is not considered.
					if (_class.IsPastoralClass && _class.NCYears.Intersects(nCYears))
					{
						result.Add(_class);
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Get academic classes.
		/// </summary>
		/// <returns></returns>
		public CLPClassSummarys GetAcademicClasses()
		{
			CLPClassSummarys result = new CLPClassSummarys();

			CLPPlanningCohortSummary planningCohort = subjectPlanningCohort.PlanningCohort;
			CLPSubjectSummary subject = subjectPlanningCohort.Subject;
			if (planningCohort != null && subject != null)
			{
				CLPNCYears nCYears = subjectPlanningCohort.NCYears;

				// get all classes willing to take it
				foreach (CLPClassSummary _class in SchoolPlan.Classes)
				{
					// An academic class must have a subject, match the cohort's subject code and
					// share an NC year.
					if (_class.IsAcademicClass 
						&& !_class.SubjectAttribute.IsNull && _class.Subject.SubjectCodeID == subject.SubjectCodeID
						&& _class.NCYears.Intersects(nCYears))
					{
						result.Add(_class);
					}
				}
			}
			return result;
		}
		#endregion

		#region Procedure methods
		/// <summary>
		/// Add a class.
		/// </summary>
		public void AddClass(CLPClassSummary _class)
		{
			CLPAssignedClass assignedClass = subjectPlanningCohort.AssignedClasses.ItemByClassID(_class.ClassID);
			if (assignedClass != null)
			{
				// update it
				if (assignedClass.Status == CLPStatusEnum.DELETE)
				{
					assignedClass.Status = CLPStatusEnum.NONE;
					subjectPlanningCohort.SetReadOnlyStates();
				}
			}
			else
			{
				// add it
				assignedClass = new CLPAssignedClass(subjectPlanningCohort.SubjectPlanningCohortID);
				// New entries start with no lessons taught and are flagged for insert when saved.
				assignedClass.Class = _class;
				assignedClass.AnyLessonsTaught = false;
				assignedClass.Status = CLPStatusEnum.INSERT;
				subjectPlanningCohort.AssignedClasses.Add(assignedClass);

				// Read-only states depend on which classes are assigned, so they are recomputed
				// after every change.
				subjectPlanningCohort.SetReadOnlyStates();
			}
		}
		/// <summary>
		/// Remove a class.
		/// </summary>
		public void RemoveClass(CLPClassSummary _class)
		{
			CLPAssignedClass assignedClass = subjectPlanningCohort.AssignedClasses.ItemByClassID(_class.ClassID);
			if (assignedClass != null)
			{
				// A class added in this session was never stored, so it is dropped. A stored one
				// is flagged for deletion on save.
				if (assignedClass.Status == CLPStatusEnum.INSERT)
				{
					// if its new, remove it
					subjectPlanningCohort.AssignedClasses.Remove(assignedClass);
				}
				else
				{
					// if its old, mark it
					assignedClass.Status = CLPStatusEnum.DELETE;
				}

				subjectPlanningCohort.SetReadOnlyStates();
			}
		}
		/// <summary>
		/// True, if current subjectPlanningCohort information is valid.
		/// </summary>
		/// <returns>True, if current subjectPlanningCohort information is valid.</returns>
		public bool Valid()
		{
			return ((subjectPlanningCohort != null) && (subjectPlanningCohort.Valid()));
		}
		/// <summary>
		/// True, if subjectPlanningCohort information has been modified.
		/// </summary>
		/// <returns>True, if subjectPlanningCohort information has been modified.</returns>
		public bool Changed()
		{
			return ((subjectPlanningCohort != null) && (subjectPlanningCohort.Changed()));
		}
		#endregion
	}
}
