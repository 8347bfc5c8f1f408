using System.Data;

namespace SYMETRO.Processes 
{
	/// <summary>
	/// Loads, saves and validates one programme of study heading.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Published)]
	public sealed class CLPPoSHeadingDetail : AbstractProcess 
	{
		#region Fields

		/// <summary>
		/// Current programme of study heading.
		/// </summary>
		private SYMETRO.Entities.CLPPoSHeading posHeading;

		#endregion
		#region Constructor

		/// <summary>
		/// Static constructor for registering database exceptions.
		/// </summary>
		static CLPPoSHeadingDetail()
		{
			// Registered so that a duplicate heading code reaches Save as
			// DatabaseExceptionDuplicateCode.
			SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof (DatabaseExceptionDuplicateCode));
		}

		/// <summary>
		/// Initialise cache.
		/// </summary>
		public CLPPoSHeadingDetail()
		{
			CLPCache.Populate();
		}

		#endregion
		#region Properties

		/// <summary>
		/// PoS Heading property.
		/// </summary>
		public SYMETRO.Entities.CLPPoSHeading PoSHeading
		{
			get { return posHeading; }
		}

		#endregion
		#region Methods
		/// <summary>
		/// Load/Refresh a programme of study heading.
		/// </summary>
		/// <param name="iidEntity">Existing programme of study heading.</param>
		/// <returns>Whether the programme of study heading was loaded.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand ("symetro.clp_pix_CLPPoSHeadingDetail_Load")]
		public bool Load(SYMETRO.Entities.IIDEntity iidEntity)
		{
			bool success = false;
			if (iidEntity != null && iidEntity.ID > 0)
			{
				System.Data.IDbCommand dbCommand = createDatabaseCommandFromAttribute();
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@pos_heading_id", iidEntity.ID);
				System.Data.DataTable detailDataTable = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataTable(dbCommand);

				// Only exactly one returned row counts as found. Zero or several rows leave an
				// empty heading and a false result.
				if (detailDataTable.Rows.Count == 1)
				{
					// load details
					posHeading = new SYMETRO.Entities.CLPPoSHeading(detailDataTable.Rows[0]);
					posHeading.ClearChangeFlags();
					success = true;
				}
			}
			else if (iidEntity != null && iidEntity.ID < 0)
			{
				// For a new heading, the caller passes a CLPPoSHeading placeholder with a negative
				// id. Only its programme of study and parent heading are copied. Any other type
				// passed here throws an InvalidCastException.
				SYMETRO.Entities.CLPPoSHeading newPosHeading = (SYMETRO.Entities.CLPPoSHeading) iidEntity;
				posHeading = new SYMETRO.Entities.CLPPoSHeading();
				posHeading.ProgrammeOfStudy = newPosHeading.ProgrammeOfStudy;
				posHeading.ParentHeading = newPosHeading.ParentHeading;
				posHeading.Active = true;
				// Change flags are cleared after the defaults are set, so a new heading with no
				// user edits reports Changed as false.
				posHeading.ClearChangeFlags();
				success = true;
			}
			if (!success)
			{
				// PoSHeading is never null after Load, even on failure.
				posHeading = new SYMETRO.Entities.CLPPoSHeading();
			}
			return success;
		}

		/// <summary>
		/// Save current programme of study heading.
		/// </summary>
		/// <returns>Whether the programme of study heading was saved.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPPoSHeadingDetail_Save")]
		public bool Save()
		{
			bool success = false;
			// Read-only processes and invalid headings are never sent to the database.
			if (!ReadOnly && Valid())
			{
				System.Data.IDbCommand dbCommand = createDatabaseCommandFromAttribute();
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@pos_heading_id", posHeading.PoSHeadingIDAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@programme_of_study_id", posHeading.ProgrammeOfStudyAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@parent_heading_id", posHeading.ParentHeadingAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@code", posHeading.CodeAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@label", posHeading.LabelAttribute);
		    
				try
				{
					using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
					{
						System.Data.DataTable savedDataTable = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataTable (dbCommand);
						// Commit comes first, so the heading and the cache change only after a
						// committed save.
						databaseTransaction.Commit();

						// This assumes the save procedure returns at least one row. With no rows,
						// Rows[0] throws.
						posHeading = new SYMETRO.Entities.CLPPoSHeading(savedDataTable.Rows[0]);
						ClearChangeFlags();
				
						// Update cache
						SYMETRO.Entities.CLPCache.PoSHeadings.Update (posHeading);
						success = true;
					}
				}
				catch (DatabaseExceptionDuplicateCode e)
				{
					// A duplicate code becomes a validation error on the heading, and Save returns
					// false.
					posHeading.ValidationErrors.Add(new SYMETRO.Entities.ValidationError(e.Message, "", null));
				}
			}
			return success;
		}

		/// <summary>
		/// Undo unsaved changes.
		/// </summary>
		/// <returns>Whether the programme of study heading was undone.</returns>
		public bool Undo()
		{
			bool success = false;
			if (posHeading != null)
			{
				// A heading that has never been saved is rolled back in memory. A saved heading is
				// reloaded from the database.
				if (posHeading.PoSHeadingIDAttribute.IsNull)
				{
					posHeading.UndoChanges();
					success = true;
				}
				else
				{
					success = Load(posHeading);
				}
			}
			return success;
		}

		/// <summary>
		/// Whether the current programme of study heading is valid.
		/// </summary>
		/// <returns>Whether the current programme of study heading is valid.</returns>
		public bool Valid()
		{
			return (posHeading != null && posHeading.Valid());
		}

		/// <summary>
		/// Whether the current programme of study heading has changes.
		/// </summary>
		/// <returns>Whether the current programme of study heading has changes.</returns>
		public bool Changed()
		{
			return (posHeading != null && posHeading.Changed());
		}

		/// <summary>
		/// Clear change flags.
		/// </summary>
		public void ClearChangeFlags()
		{
			if (posHeading != null)
			{
				posHeading.ClearChangeFlags();
			}
		}

		#endregion
	}
}
