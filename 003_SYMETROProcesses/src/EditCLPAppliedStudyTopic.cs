using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Process for edit applied study topic detail.
	/// </summary>
	[ThirdPartyPublication( ThirdPartyPublicationAttribute.enumType.ALL )]
	public sealed class EditCLPAppliedStudyTopic : AbstractProcess
	{
		private CLPAppliedStudyTopic        appliedStudyTopic;
		private CLPSubjectPlanningCohort    subjectPlanningCohort;
		private CLPAcademicYear    academicYear;

		#region Public properties

		/// <summary>
		/// AppliedStudyTopic being edited
		/// </summary>
		public  CLPAppliedStudyTopic AppliedStudyTopic 
		{
			get
			{
				return appliedStudyTopic;
			}
		}
		/// <summary>
		/// CLPSubjectPlanningCohort being parent of the applied study topic
		/// </summary>
		public CLPSubjectPlanningCohort SubjectPlanningCohort
		{
			get 
			{ 
				return subjectPlanningCohort; 
			}
		}
		/// <summary>
		/// AcademicYear An instance of CLPAcademicYear for deciding weeks
		/// </summary>
		public CLPAcademicYear AcademicYear
		{
			get 
			{ 
				return academicYear; 
			}
		}
		/// <summary>
		/// True if you can edit the applied study topic
		/// </summary>
		public bool CanEdit
		{
			get
			{
				string processID = "CLPAppliedStudyTopic-Edit";
				// Editing needs the process to be both available and not read-only for the current
				// user.
				return (Cache.ProcessAvailable(processID) && !Cache.ProcessReadOnly(processID));
			}
		}
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public EditCLPAppliedStudyTopic(CLPAppliedStudyTopic appliedStudyTopic, CLPSubjectPlanningCohort subjectPlanningCohort, CLPAcademicYear academicYear) :
			base()
		{
			// The references passed in are kept, so edits apply directly to the caller's objects.
			this.appliedStudyTopic = appliedStudyTopic;
			this.subjectPlanningCohort = subjectPlanningCohort;
			this.academicYear = academicYear;
		}

		#region Procedure methods

		/// <summary>
		/// True, if current appliedStudyTopic information is valid.
		/// </summary>
		/// <returns>True, if current appliedStudyTopic information is valid.</returns>
		public bool Valid()
		{
			return ((appliedStudyTopic != null) && (appliedStudyTopic.Valid()));
		}
		/// <summary>
		/// True, if appliedStudyTopic information has been modified.
		/// </summary>
		/// <returns>True, if appliedStudyTopic information has been modified.</returns>
		public bool Changed()
		{
			return ((appliedStudyTopic != null) && (appliedStudyTopic.Changed()));
		}
		/// <summary>
		/// Calculate the end date.
		/// </summary>
		public void CalculateEndDate()
		{
			// The end date depends on the cohort's lesson periods per week. A null cohort or topic
			// throws here.
			appliedStudyTopic.CalculateEndDate(subjectPlanningCohort.LessonPeriodsPerWeekAttribute);
		}
		#endregion
	}
}
