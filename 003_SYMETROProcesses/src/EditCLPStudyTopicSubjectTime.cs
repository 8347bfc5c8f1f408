using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Process for edit class time detail.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class EditCLPStudyTopicSubjectTime : AbstractProcess
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public EditCLPStudyTopicSubjectTime(CLPStudyTopicSubjectTime subjectTime, CLPStudyTopicSubjectTimes subjectTimes) :
			base()
		{
			// Caches are filled before the subject time is used.
			CLPCache.Populate();
			this.subjectTime = subjectTime;
			this.subjectTimes = subjectTimes;
		}

		#region Public properties
		/// <summary>
		/// SubjectTime being edited
		/// </summary>
		public  CLPStudyTopicSubjectTime SubjectTime 
		{
			get
			{
				return subjectTime;
			}
		}
		public CLPStudyTopicSubjectTimes SubjectTimes
		{
			get 
			{ 
				return subjectTimes; 
			}
		}
		#endregion

		#region Procedure methods

		/// <summary>
		/// True, if current subjectTime information is valid.
		/// </summary>
		/// <returns>True, if current subjectTime information is valid.</returns>
		public bool Valid()
		{
			return ((subjectTime != null) && (subjectTime.Valid()));
		}
		/// <summary>
		/// True, if subjectTime information has been modified.
		/// </summary>
		/// <returns>True, if subjectTime information has been modified.</returns>
		public bool Changed()
		{
			// A null subject time counts as unchanged rather than throwing.
			return ((subjectTime != null) && (subjectTime.Changed()));
		}
		#endregion
		
		#region Private fields

		private CLPStudyTopicSubjectTime    subjectTime;
		private CLPStudyTopicSubjectTimes    subjectTimes;
		#endregion
	}
}
