namespace SYMETRO.Processes 
{
	/// <summary>
	/// Loads, saves and validates one programme of study.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Published)]
	public sealed class CLPProgrammeOfStudyDetail : AbstractProcess 
	{
		#region Fields

		/// <summary>
		/// Current programme of study.
		/// </summary>
		private SYMETRO.Entities.CLPProgrammeOfStudy programmeOfStudy;

		#endregion
		#region Constructor

		/// <summary>
		/// Static constructor for registering database exceptions.
		/// </summary>
		static CLPProgrammeOfStudyDetail()
		{
			// Registered so that a duplicate programme code reaches Save as
			// DatabaseExceptionDuplicateCode.
			SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof (DatabaseExceptionDuplicateCode));
		}

		/// <summary>
		/// Initialise cache.
		/// </summary>
		public CLPProgrammeOfStudyDetail()
		{
			CLPCache.Populate();
		}

		#endregion
		#region Properties

		/// <summary>
		/// PoS property.
		/// </summary>
		public SYMETRO.Entities.CLPProgrammeOfStudy ProgrammeOfStudy
		{
			get { return programmeOfStudy; }
		}

		#endregion
		#region Methods
		/// <summary>
		/// Load/Refresh a programme of study.
		/// </summary>
		/// <param name="iidEntity">Existing programme of study.</param>
		/// <returns>Whether the programme of study was loaded.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand ("symetro.clp_pix_CLPProgrammeOfStudyDetail_Load")]
		public bool Load(SYMETRO.Entities.IIDEntity iidEntity)
		{
			bool success = false;
			// A positive id loads from the database. A negative id creates a new active programme.
			// Null or zero leaves an empty programme and a false result.
			if (iidEntity != null && iidEntity.ID > 0)
			{
				System.Data.IDbCommand dbCommand = createDatabaseCommandFromAttribute();
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@programme_of_study_id", iidEntity.ID);
				System.Data.DataTable detailDataTable = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataTable(dbCommand);

				// Only a single returned row counts as a successful load.
				if (detailDataTable.Rows.Count == 1)
				{
					// load details
					programmeOfStudy = new SYMETRO.Entities.CLPProgrammeOfStudy(detailDataTable.Rows[0]);
					programmeOfStudy.ClearChangeFlags();
					success = true;
				}
			}
			else if (iidEntity != null && iidEntity.ID < 0)
			{
				programmeOfStudy = new SYMETRO.Entities.CLPProgrammeOfStudy();
				programmeOfStudy.Active = true;
				// Clearing the flags after setting Active keeps a new, untouched programme from
				// reporting changes.
				programmeOfStudy.ClearChangeFlags();

				success = true;
			}
			if (!success)
			{
				// ProgrammeOfStudy is never null after Load, even when Load returns false.
				programmeOfStudy = new SYMETRO.Entities.CLPProgrammeOfStudy();
			}
			return success;
		}

		/// <summary>
		/// Save current programme of study.
		/// </summary>
		/// <returns>Whether the programme of study was saved.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPProgrammeOfStudyDetail_Save")]
		public bool Save()
		{
			bool success = false;
			if (!ReadOnly && Valid())
			{
				System.Data.IDbCommand dbCommand = createDatabaseCommandFromAttribute();
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@programme_of_study_id", programmeOfStudy.ProgrammeOfStudyIDAttribute);
				// The subject and key stage are dereferenced directly, so both must be set before
				// Save. Valid() is expected to enforce this.
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@subject_code_id", programmeOfStudy.Subject.SubjectCodeIDAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@keystage_id", programmeOfStudy.KeyStage.KeyStageIDAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@code", programmeOfStudy.CodeAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@label", programmeOfStudy.LabelAttribute);
		    
				try
				{
					using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
					{
						System.Data.DataTable savedDataTable = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataTable (dbCommand);
						// The programme is rebuilt and the cache updated only after the commit
						// succeeds.
						databaseTransaction.Commit();

						programmeOfStudy = new SYMETRO.Entities.CLPProgrammeOfStudy(savedDataTable.Rows[0]);
						ClearChangeFlags();
				
						// Update cache
						SYMETRO.Entities.CLPCache.ProgrammeOfStudys.Update (programmeOfStudy);
						success = true;
					}
				}
				catch (DatabaseExceptionDuplicateCode e)
				{
					// A duplicate code is turned into a validation error on the programme, and
					// Save returns false.
					programmeOfStudy.ValidationErrors.Add(new SYMETRO.Entities.ValidationError(e.Message, "", null));
				}
			}
			return success;
		}

		/// <summary>
		/// Undo unsaved changes.
		/// </summary>
		/// <returns>Whether the programme of study was undone.</returns>
		public bool Undo()
		{
			bool success = false;
			if (programmeOfStudy != null)
			{
				// A programme with no id is rolled back in memory. A saved one is reloaded from
				// the database.
				if (programmeOfStudy.ProgrammeOfStudyIDAttribute.IsNull)
				{
					programmeOfStudy.UndoChanges();
					success = true;
				}
				else
				{
					success = Load(programmeOfStudy);
				}
			}
			return success;
		}

		/// <summary>
		/// Whether the current programme of study is valid.
		/// </summary>
		/// <returns>Whether the current programme of study is valid.</returns>
		public bool Valid()
		{
			return (programmeOfStudy != null && programmeOfStudy.Valid());
		}

		/// <summary>
		/// Whether the current programme of study has changes.
		/// A programme of study must always have changes when used to update a programme of study.
		/// </summary>
		/// <returns>Whether the current programme of study has changes.</returns>
		public bool Changed()
		{
			return (programmeOfStudy != null && programmeOfStudy.Changed());
		}

		/// <summary>
		/// Clear change flags.
		/// </summary>
		public void ClearChangeFlags()
		{
			if (programmeOfStudy != null)
			{
				programmeOfStudy.ClearChangeFlags();
			}
		}

		#endregion
	}
}
