namespace SYMETRO.Processes 
{
	/// <summary>
	/// Loads, saves and validates one programme of study requirement.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Published)]
	public sealed class CLPPoSRequirementDetail : AbstractProcess 
	{
		#region Fields

		/// <summary>
		/// Current programme of study requirement.
		/// </summary>
		private SYMETRO.Entities.CLPPoSRequirement posRequirement;

		#endregion
		#region Constructor

		/// <summary>
		/// Static constructor for registering database exceptions.
		/// </summary>
		static CLPPoSRequirementDetail()
		{
			// Code and reference are each registered so that each kind of duplicate can be caught
			// separately in Save.
			SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof (DatabaseExceptionDuplicateCode));
			SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof (DatabaseExceptionDuplicateReference));
		}

		/// <summary>
		/// Initialise cache.
		/// </summary>
		public CLPPoSRequirementDetail()
		{
			CLPCache.Populate();
		}

		#endregion
		#region Properties

		/// <summary>
		/// PoS requirement property.
		/// </summary>
		public SYMETRO.Entities.CLPPoSRequirement PoSRequirement
		{
			get { return posRequirement; }
		}

		#endregion
		#region Methods
		/// <summary>
		/// Load/Refresh a programme of study requirement.
		/// </summary>
		/// <param name="iidEntity">Existing programme of study requirement.</param>
		/// <returns>Whether the programme of study requirement was loaded.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand ("symetro.clp_pix_CLPPoSRequirementDetail_Load")]
		public bool Load(SYMETRO.Entities.IIDEntity iidEntity)
		{
			bool success = false;
			if (iidEntity != null && iidEntity.ID > 0)
			{
				System.Data.IDbCommand dbCommand = createDatabaseCommandFromAttribute();
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@pos_requirement_id", iidEntity.ID);
				System.Data.DataTable detailDataTable = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataTable(dbCommand);

				// Exactly one row is required. Anything else leaves an empty requirement and a
				// false result.
				if (detailDataTable.Rows.Count == 1)
				{
					// load details
					posRequirement = new SYMETRO.Entities.CLPPoSRequirement(detailDataTable.Rows[0]);
					posRequirement.ClearChangeFlags();
					success = true;
				}
			}
			else if (iidEntity != null && iidEntity.ID < 0)
			{
				// A new requirement copies only the parent heading from the negative-id
				// placeholder. A placeholder of another type throws an InvalidCastException.
				SYMETRO.Entities.CLPPoSRequirement newPosRequirement = (SYMETRO.Entities.CLPPoSRequirement) iidEntity;
				posRequirement = new SYMETRO.Entities.CLPPoSRequirement();
				posRequirement.ParentHeading = newPosRequirement.ParentHeading;
				posRequirement.Active = true;
				// The active default is not counted as a change, because the flags are cleared
				// after it is set.
				posRequirement.ClearChangeFlags();
				success = true;
			}
			if (!success)
			{
				// PoSRequirement is never null after Load, even on failure.
				posRequirement = new SYMETRO.Entities.CLPPoSRequirement();
			}
			return success;
		}

		/// <summary>
		/// Save current programme of study requirement.
		/// </summary>
		/// <returns>Whether the programme of study requirement was saved.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPPoSRequirementDetail_Save")]
		public bool Save()
		{
			bool success = false;
			// Saving needs a writable process and a valid requirement. Otherwise false is returned
			// and nothing is sent.
			if (!ReadOnly && Valid())
			{
				System.Data.IDbCommand dbCommand = createDatabaseCommandFromAttribute();
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@pos_requirement_id", posRequirement.PoSRequirementIDAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@parent_heading_id", posRequirement.ParentHeadingAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@code", posRequirement.CodeAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@reference", posRequirement.ReferenceAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@label", posRequirement.LabelAttribute);
		    
				try
				{
					using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
					{
						System.Data.DataTable savedDataTable = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataTable (dbCommand);
						// The commit happens before the requirement is rebuilt and before the
						// cache is updated, so an uncommitted save changes neither.
						databaseTransaction.Commit();

						// The requirement is rebuilt from the first returned row, which must
						// exist, so any database-assigned id is picked up.
						posRequirement = new SYMETRO.Entities.CLPPoSRequirement(savedDataTable.Rows[0]);
						ClearChangeFlags();
				
						// Update cache
						SYMETRO.Entities.CLPCache.PoSRequirements.Update (posRequirement);
						success = true;
					}
				}
				catch (DatabaseExceptionDuplicateCode e)
				{
					// A duplicate code becomes a validation error on the requirement, and Save
					// returns false.
					posRequirement.ValidationErrors.Add(new SYMETRO.Entities.ValidationError(e.Message, "", null));
				}
				catch (DatabaseExceptionDuplicateReference e)
				{
					// A duplicate reference is reported the same way as a duplicate code, as a
					// validation error with a false result.
					posRequirement.ValidationErrors.Add(new SYMETRO.Entities.ValidationError(e.Message, "", null));
				}
			}
			return success;
		}

		/// <summary>
		/// Undo unsaved changes.
		/// </summary>
		/// <returns>Whether the programme of study requirement was undone.</returns>
		public bool Undo()
		{
			bool success = false;
			if (posRequirement != null)
			{
				// A requirement with no id is rolled back in memory. A saved one is reloaded,
				// which discards edits.
				if (posRequirement.PoSRequirementIDAttribute.IsNull)
				{
					posRequirement.UndoChanges();
					success = true;
				}
				else
				{
					success = Load(posRequirement);
				}
			}
			return success;
		}

		/// <summary>
		/// Whether the current programme of study requirement is valid.
		/// </summary>
		/// <returns>Whether the current programme of study requirement is valid.</returns>
		public bool Valid()
		{
			return (posRequirement != null && posRequirement.Valid());
		}

		/// <summary>
		/// Whether the current programme of study requirement has changes.
		/// A programme of study requirement must always have changes when used to update a programme of study requirement.
		/// </summary>
		/// <returns>Whether the current programme of study requirement has changes.</returns>
		public bool Changed()
		{
			return (posRequirement != null && posRequirement.Changed());
		}

		/// <summary>
		/// Clear change flags.
		/// </summary>
		public void ClearChangeFlags()
		{
			if (posRequirement != null)
			{
				posRequirement.ClearChangeFlags();
			}
		}

		#endregion
	}
}
