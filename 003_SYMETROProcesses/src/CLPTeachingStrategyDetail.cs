using System.Data;
using System.Runtime.CompilerServices;

using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Represents functions on teaching strategy detail of a class.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class CLPTeachingStrategyDetail : AbstractProcess
	{
		/// <summary>
		/// Registers the duplicate-code processor once per type load, so a duplicate-code error
		/// from the database can surface as DatabaseExceptionDuplicateCode and be caught by Save
		/// below.
		/// </summary>
		static CLPTeachingStrategyDetail()
		{
			#region Set up database exceptions

			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateCode));

			#endregion
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		public CLPTeachingStrategyDetail() :
			base()
		{
			// Popuate caches
			CLPCache.Populate();
		}
		#region Data access methods

		private CLPTeachingStrategy teachingStrategy; // underlying data

		/// <summary>
		/// Get the underlying teachingStrategy data.
		/// </summary>
		public CLPTeachingStrategy TeachingStrategy
		{
			get
			{
				return teachingStrategy;
			}
		}
		#endregion

		#region Database interaction methods

		/// <summary>
		/// Loads TeachingStrategy information
		/// </summary>
		/// <param name="iidEntity">Unique identifier for a teachingStrategy</param>
		/// <returns>True, teachingStrategy information successfully loaded</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute(@"symetro.clp_pix_CLPTeachingStrategyDetail_Load")]
		public bool Load(IIDEntity iidEntity)
		{
			// Any outcome that does not set this stays false and falls through to the empty-entity
			// reset at the end.
			bool success = false;

			// A positive ID loads an existing strategy. A negative ID starts a new one. Zero or
			// null loads nothing.
			if (iidEntity != null && iidEntity.ID > 0)
			{
				IDbCommand databaseCommand = this.createDatabaseCommandFromAttribute();
				databaseCommand.CommandType = CommandType.StoredProcedure;

				// Add Parameters
				DatabaseCommandCreator.addCommandParameter(databaseCommand, "@teaching_strategy_id", iidEntity.ID);

				// Perform the query
				DataSet ds = Cache.CurrentDatabase.RetrieveDataSet(databaseCommand);

				// Create entity representation from the query result
				teachingStrategy = new CLPTeachingStrategy(ds);
				// Freshly loaded data must not count as a user change, or Changed() would report
				// edits straight after Load.
				teachingStrategy.ClearChangeFlags();
				success = true;
			}
			else if (iidEntity != null && iidEntity.ID < 0)
			{
				teachingStrategy = new CLPTeachingStrategy();
				// A new strategy starts active. Flags are cleared afterwards, so this default is
				// not reported as a change.
				teachingStrategy.Active = true;
				teachingStrategy.ClearChangeFlags();
				success = true;
			}

			// On failure the field still holds an empty entity rather than null or the previous
			// strategy.
			if (!success)
			{
				teachingStrategy = new CLPTeachingStrategy();
			}

			return success;
		}
		/// <summary>
		/// Saves and replaces the TeachingStrategy if an identifier exists.
		/// </summary>
		/// <returns>True, the teachingStrategy is successfully saved</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute(@"symetro.clp_pix_CLPTeachingStrategyDetail_Save")]
		public bool Save()
		{
			bool success = false;
			// validate the attributes
			if ((!this.ReadOnly) && (this.Valid()))
			{
				IDbCommand databaseCommand = this.createDatabaseCommandFromAttribute();
				databaseCommand.CommandType = CommandType.StoredProcedure;

				// Build the commands
				DatabaseCommandCreator.addCommandParameter(databaseCommand, "@teaching_strategy_id", teachingStrategy.TeachingStrategyIDAttribute);
				DatabaseCommandCreator.addCommandParameter(databaseCommand, "@teaching_strategy_type_id", teachingStrategy.TeachingStrategyTypeAttribute);
				DatabaseCommandCreator.addCommandParameter(databaseCommand, "@subject_code_id", teachingStrategy.SubjectAttribute);
				DatabaseCommandCreator.addCommandParameter(databaseCommand, "@code", teachingStrategy.CodeAttribute);
				DatabaseCommandCreator.addCommandParameter(databaseCommand, "@label", teachingStrategy.LabelAttribute);
				// The strategy's NC years travel as one XML parameter rather than as separate
				// rows.
				DatabaseCommandCreator.addCommandParameter(databaseCommand, "@ncyears_XML", teachingStrategy.NCYears.GetNCYearIDsSaveXMLContent());

				try
				{
					using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
					{
						// Perform the query
						DataSet ds = Cache.CurrentDatabase.RetrieveDataSet(databaseCommand);

						// Commit happens before the entity is rebuilt from the returned data. If
						// the query throws, nothing is committed.
						databaseTransaction.Commit();

						// Create entity representation from the query result
						teachingStrategy = new CLPTeachingStrategy(ds);
						ClearChangeFlags();

						// The shared cache is refreshed only after a successful commit, so it
						// never holds unsaved values.
						CLPCache.TeachingStrategys.Update(teachingStrategy);

						success = true;
					}
				}
				catch (DatabaseExceptionDuplicateCode e)
				{
					// A duplicate code becomes a validation error on the entity for display, not
					// an exception to the caller. Save returns false.
					teachingStrategy.ValidationErrors.Add(new ValidationError(e.Message, string.Empty, null));
				}
			}

			return success;
		}
		#endregion

		#region Procedure methods

		/// <summary>
		/// Undo the changes made.
		/// </summary>
		/// <returns></returns>
		public bool Undo()
		{
			bool success = false;
			if (teachingStrategy != null)
			{
				// A strategy with no stored ID has nothing to reload, so it is reverted in memory.
				// Otherwise it is reloaded from the database.
				if (teachingStrategy.TeachingStrategyIDAttribute.IsNull)
				{
					teachingStrategy.UndoChanges();
					success = true;
				}
				else
				{
					success = Load(teachingStrategy);
				}
			}
			return success;
		}
		/// <summary>
		/// True, if current teachingStrategy information is valid.
		/// </summary>
		/// <returns>True</returns>
		public bool Valid()
		{
			return ((teachingStrategy != null) && (teachingStrategy.Valid()));
		}
		/// <summary>
		/// True, if teachingStrategy information has been modified.
		/// </summary>
		/// <returns>True</returns>
		public bool Changed()
		{
			return ((teachingStrategy != null) && (teachingStrategy.Changed()));
		}
		/// <summary>
		/// Clears the teachingStrategy changed flags.
		/// </summary>
		public void ClearChangeFlags()
		{
			if (teachingStrategy != null)
			{
				teachingStrategy.ClearChangeFlags();
			}
		}
		#endregion
	}
}
