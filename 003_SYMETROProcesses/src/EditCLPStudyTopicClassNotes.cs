using System;
using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Process for edit study topic class notes.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class EditCLPStudyTopicClassNotes : AbstractProcess
	{
		private readonly ICLPStudyTopic                         studyTopic;
		private readonly CLPClassSummary                        _class;
		private readonly CLPAppliedStudyTopicAssignedClassSummary    appliedStudyTopicAssignedClass;
		private readonly DateTime                               referenceDate;
		#region Public properties
		/// <summary>
		/// StudyTopic being edited
		/// </summary>
		public  ICLPStudyTopic StudyTopic 
		{
			get
			{
				return studyTopic;
			}
		}
		/// <summary>
		/// Class associated
		/// </summary>
		public  CLPClassSummary Class 
		{
			get
			{
				return _class;
			}
		}
		/// <summary>
		/// AppliedStudyTopicAssignedClass being edited
		/// </summary>
		public  CLPAppliedStudyTopicAssignedClassSummary AppliedStudyTopicAssignedClass 
		{
			get
			{
				return appliedStudyTopicAssignedClass;
			}
		}
		/// <summary>
		/// Set to the start date of the applied study topic when loaded.
		/// </summary>
		public DateTime ReferenceDate
		{
			get 
			{ 
				return referenceDate;
			}
		}
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public EditCLPStudyTopicClassNotes(CLPAppliedStudyTopicAssignedClassSummary appliedStudyTopicAssignedClass,
            ICLPStudyTopic studyTopic, CLPClassSummary _class, DateTime referenceDate) :
			base()
		{
			this.appliedStudyTopicAssignedClass = appliedStudyTopicAssignedClass;
			this.studyTopic = studyTopic;
			this._class = _class;
			this.referenceDate = referenceDate;
		}

		#region Procedure methods

		/// <summary>
		/// True, if the entity is valid.
		/// </summary>
		/// <returns>True, if the entity is valid.</returns>
		public bool Valid()
		{
			// Only the notes attribute is checked. Other fields of the assigned class are not
			// edited by this process.
			return ( ( appliedStudyTopicAssignedClass != null ) && ( appliedStudyTopicAssignedClass.NotesAttribute.Valid() ) );
		}
		/// <summary>
		/// True, if the entity has changed.
		/// </summary>
		/// <returns>True, if the entity has changed.</returns>
		public bool Changed()
		{
			// Changes are judged on the notes alone.
			return ( ( appliedStudyTopicAssignedClass != null ) && ( appliedStudyTopicAssignedClass.NotesAttribute.Changed() ) );
		}
		#endregion
	}
}
