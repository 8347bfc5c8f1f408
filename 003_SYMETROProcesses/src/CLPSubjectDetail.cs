using System.Data;
using System.Runtime.CompilerServices;
using DatabaseCommandCreator;
using SYMETRO.Entities;
using BaseInterfaces;
using System.Drawing;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Manages details of an individual CLP Subject record.
	/// </summary>
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.ThirdParty)]
	public sealed class CLPSubjectDetail : AbstractProcess
	{
		#region Fields
		/// <summary>
		/// Holds the CLP Subject record.
		/// </summary>
		private CLPSubject subject;
		#endregion

		#region Constructor and Destructor
		/// <summary>
		/// Static constructor for CLPSubjectDetail class.
		/// </summary>
		static CLPSubjectDetail()
		{
			// register exceptions to throw
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateCode));
			// These registrations let Save catch the procedure's duplicate and invalid errors by
			// type and show them as validation messages.
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateTitle));
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionInvalidSubject));
		}
		/// <summary>
		/// Constructor for this class.
		/// Calls the base class's constructor first, to populate the caches.
		/// </summary>
		public CLPSubjectDetail()
		{
			LookupCache.Populate();
			CLPCache.Populate();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the subject record.
		/// </summary>
		public CLPSubject Subject
		{
			get
			{
				return subject;
			}
		}

		#endregion Properties

		#region Public Methods
		/// <summary>
		/// Load CLP Subject details from the database.
		/// </summary>
		/// <param name="iidEntity">The iid.</param>
		/// <returns>The results of the load.</returns>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectDetail_Load")]
		public bool Load(IIDEntity iidEntity)
		{
			// returned result
			bool isLoaded = false;

			// work out whether we are loading from the database or creating a new one
			if (iidEntity != null && iidEntity.ID > 0)
			{
				// create command from attribute
				IDbCommand cmd = createDatabaseCommandFromAttribute();
				cmd.CommandType = CommandType.StoredProcedure;
				// A positive ID loads an existing subject; a negative ID creates a new one with
				// defaults; null or zero yields an empty subject and false.
				DatabaseCommandCreator.addCommandParameter(cmd, "@subject_code_id", iidEntity.ID);

				// retrieve results
				DataSet ds = Cache.CurrentDatabase.RetrieveDataSet(cmd);
				subject = new CLPSubject(ds);

				// clear the change flags
				subject.ClearChangeFlags();

				// passed
				isLoaded = true;
			}
			else
				if (iidEntity != null && iidEntity.ID < 0)
			{
				// create empty subject
				subject = new CLPSubject();

				// set default values
				subject.Active = true;
				subject.Core = false;
				subject.Default = false;
				subject.BackgroundColour = Color.White;
				subject.ForegroundColour = Color.Black;

				// add all active NC years
				foreach (CLPNCYear ncYear in CLPCache.NCYears)
				{
					// Only active NC years are preselected on a new subject.
					if (ncYear.Active) 
						subject.NCYears.Add(ncYear);
				}

				// clear changes flags
				subject.ClearChangeFlags();

				// passed
				isLoaded = true;
			}

			// A failed load still leaves a non-null subject, so Valid and Changed stay safe to
			// call.
			if (!isLoaded)
			{
				// create empty subject
				subject = new CLPSubject();
			}
			return isLoaded;
		}

		/// <summary>
		/// Saves this CLP Subject to the database.
		/// </summary>
		/// <returns>The results of the save.</returns>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectDetail_Save")]
		public bool Save()
		{
			// returned result
			bool isSaved = false;

			// don't save if in read only mode
			if (!ReadOnly && Valid())
			{
				// create command from attribute with appropriate parameters
				IDbCommand cmd = createDatabaseCommandFromAttribute();
				cmd.CommandType = CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(cmd, "@subject_code_id", subject.SubjectCodeIDAttribute);
				DatabaseCommandCreator.addCommandParameter(cmd, "@code", subject.CodeAttribute);
				DatabaseCommandCreator.addCommandParameter(cmd, "@title", subject.TitleAttribute);
				DatabaseCommandCreator.addCommandParameter(cmd, "@core", subject.CoreAttribute);
				DatabaseCommandCreator.addCommandParameter(cmd, "@active", subject.ActiveAttribute);
				DatabaseCommandCreator.addCommandParameter(cmd, "@default", subject.DefaultAttribute);
				// Colours are stored as Win32 integer colour values through ColorTranslator.
				DatabaseCommandCreator.addCommandParameter(cmd, "@background_colour", ColorTranslator.ToWin32(subject.BackgroundColour));
				DatabaseCommandCreator.addCommandParameter(cmd, "@foreground_colour", ColorTranslator.ToWin32(subject.ForegroundColour));
				DatabaseCommandCreator.addCommandParameter(cmd, "@coordinator_id", subject.Coordinator.PersonIDAttribute);
				DatabaseCommandCreator.addCommandParameter(cmd, "@ncyears_XML", subject.NCYears.GetNCYearIDsSaveXMLContent());
				DatabaseCommandCreator.addCommandParameter(cmd, "@dfes_subject_code_id", subject.GeneralSubjectsAttribute);
				DatabaseCommandCreator.addCommandParameter(cmd, "@same_sex_teacher", subject.SameSexTeachderAttribute);

				// Duplicate code, duplicate title, unique code and invalid subject errors become
				// validation errors on the subject, and Save returns false instead of throwing.
				try
				{
					using (DatabaseTransaction transaction = new DatabaseTransaction())
					{
						// retrieve results
						DataSet ds = Cache.CurrentDatabase.RetrieveDataSet(cmd);

						// commit transaction
						transaction.Commit();

						// reload
						subject = new CLPSubject(ds);

						// clear change flags
						ClearChangeFlags();

						// update the lists
						CLPCache.Subjects.Update(subject);

						// passed
						isSaved = true;
					}
				}
				catch (DatabaseExceptionDuplicateCode ex)
				{
					// invalid subject code
					subject.ValidationErrors.Add(new ValidationError(ex.Message, ""));
				}
				catch (DatabaseExceptionDuplicateTitle ex)
				{
					// invalid subject name
					subject.ValidationErrors.Add(new ValidationError(ex.Message, ""));
				}
				catch (DatabaseExceptionUniqueCodeViolated ex)
				{
					// Unique Code violated
					subject.ValidationErrors.Add(new ValidationError(ex.Message, ""));
				}
				catch (DatabaseExceptionInvalidSubject ex)
				{
					// Invalid Subject
					subject.ValidationErrors.Add(new ValidationError(ex.Message, ""));
				}
			}
			return isSaved;
		}

		/// <summary>
		/// Undo changes to this CLP Subject.
		/// </summary>
		/// <returns>The results of the undo.</returns>
		public bool Undo()
		{
			// returned result
			bool isLoaded = false;

			// check validity of subject
			if (subject != null)
			{
				// are we dealing with an new subject record or an existing one?
				if (subject.SubjectCodeIDAttribute.IsNull)
				{
					// undo changes for this new subject
					subject.UndoChanges();
					isLoaded = true;
				}
				else
				{
					// reload from database
					isLoaded = Load(subject);
				}
			}
			return isLoaded;
		}

		/// <summary>
		/// Performs any validation and returns whether or not the subject is valid.
		/// </summary>
		/// <returns>True if the details are valid. False otherwise.</returns>
		public bool Valid()
		{
			return subject != null && subject.Valid();
		}

		/// <summary>
		/// Value changed flag.
		/// </summary>
		/// <returns>True if value changed, false otherwise</returns>
		public bool Changed()
		{
			return subject != null && subject.Changed();
		}

		/// <summary>
		/// Clears the changes on the Subject.
		/// </summary>
		public void ClearChangeFlags()
		{
			if (subject != null)
			{
				subject.ClearChangeFlags();
			}
		}
		#endregion
	}
}
