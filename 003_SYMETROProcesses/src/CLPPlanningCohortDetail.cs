namespace SYMETRO.Processes 
{
	/// <summary>
	/// Loads, saves and validates one planning cohort.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Published)]
	public sealed class CLPPlanningCohortDetail : AbstractProcess 
	{
		#region Fields

		/// <summary>
		/// Current planning cohort.
		/// </summary>
		private SYMETRO.Entities.CLPPlanningCohort planningCohort;

		#endregion
		#region Constructor

		/// <summary>
		/// Static constructor for registering database exceptions.
		/// </summary>
		static CLPPlanningCohortDetail()
		{
			// Registered once per type so that the database layer can raise a duplicate-name
			// failure as DatabaseExceptionDuplicateName, which Save catches.
			SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof (DatabaseExceptionDuplicateName));
		}

		/// <summary>
		/// Initialise lookups and cache.
		/// </summary>
		public CLPPlanningCohortDetail()
		{
			// Both caches are populated before any load or save, so later cache updates in Save
			// work on filled collections.
			LookupCache.Populate();
			CLPCache.Populate();
		}

		#endregion
		#region Properties

		/// <summary>
		/// Planning cohort property.
		/// </summary>
		public SYMETRO.Entities.CLPPlanningCohort PlanningCohort
		{
			get { return planningCohort; }
		}

		#endregion
		#region Methods
		/// <summary>
		/// Load/Refresh a planning cohort.
		/// </summary>
		/// <param name="iidEntity">Existing planning cohort or id set to -1.</param>
		/// <returns>Whether the planning cohort was loaded.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand ("symetro.clp_pix_CLPPlanningCohortDetail_Load")]
		public bool Load(SYMETRO.Entities.IIDEntity iidEntity)
		{
			bool success = false;
			// Only a positive id reads from the database. A negative id starts a new cohort, and
			// null or zero falls through to an empty cohort with a false result.
			if (iidEntity != null && iidEntity.ID > 0)
			{
				System.Data.IDbCommand dbCommand = createDatabaseCommandFromAttribute();
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@planning_cohort_id", iidEntity.ID);
				System.Data.DataSet detailDataSet = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataSet(dbCommand);

				planningCohort = new SYMETRO.Entities.CLPPlanningCohort(detailDataSet);
				planningCohort.ClearChangeFlags();
				success = true;
			}
			else if (iidEntity != null && iidEntity.ID < 0)
			{
				planningCohort = new SYMETRO.Entities.CLPPlanningCohort();
				// A new cohort starts active and not default. The flags are cleared afterwards, so
				// these starting values do not count as user changes.
				planningCohort.Active = true;
				planningCohort.Default = false;
				planningCohort.ClearChangeFlags();

				success = true;
			}
			if (!success)
			{
				// PlanningCohort is never left null after Load, even when Load returns false, so
				// callers can bind to it without a null check.
				planningCohort = new SYMETRO.Entities.CLPPlanningCohort();
			}
			return success;
		}

		/// <summary>
		/// Save current planning cohort.
		/// </summary>
		/// <returns>Whether the planning cohort was saved.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPPlanningCohortDetail_Save")]
		public bool Save()
		{
			bool success = false;
			// Nothing is sent when the process is read-only or validation fails. Any validation
			// errors stay on the cohort for the caller.
			if (!ReadOnly && Valid())
			{
				System.Data.IDbCommand dbCommand = createDatabaseCommandFromAttribute();
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@planning_cohort_id", planningCohort.PlanningCohortIDAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@name", planningCohort.NameAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@active", planningCohort.ActiveAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@default", planningCohort.DefaultAttribute);
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@owner_id", planningCohort.Owner.PersonIDAttribute);
		    
				// The cohort's NC years go to the stored procedure as one XML parameter, not as
				// separate rows.
				DatabaseCommandCreator.addCommandParameter(dbCommand, "@ncyears_XML", planningCohort.NCYears.GetNCYearIDsSaveXMLContent());

				try
				{
					using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
					{
						System.Data.DataSet savedDataSet = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataSet (dbCommand);
						// The commit comes before the entity is rebuilt, so the cohort is replaced
						// only when the save has been committed.
						databaseTransaction.Commit();

						// The cohort is rebuilt from the returned data set, which picks up any
						// database-assigned id for a new cohort.
						planningCohort = new SYMETRO.Entities.CLPPlanningCohort(savedDataSet);
						ClearChangeFlags();
				
						// Update cache
						SYMETRO.Entities.CLPCache.PlanningCohorts.Update (planningCohort);
						success = true;
					}
				}
				catch (DatabaseExceptionDuplicateName e)
				{
					// A duplicate name is reported as a validation error on the unchanged cohort,
					// and Save returns false without throwing.
					planningCohort.ValidationErrors.Add(new SYMETRO.Entities.ValidationError(e.Message, "", null));
				}
			}
			return success;
		}

		/// <summary>
		/// Undo unsaved changes.
		/// </summary>
		/// <returns>Whether the planning cohort was undone.</returns>
		public bool Undo()
		{
			bool success = false;
			if (planningCohort != null)
			{
				// A cohort with no id has never been saved and has nothing to reload, so its
				// in-memory changes are rolled back instead.
				if (planningCohort.PlanningCohortIDAttribute.IsNull)
				{
					planningCohort.UndoChanges();
					success = true;
				}
				else
				{
					// A saved cohort is reloaded from the database, which discards unsaved edits
					// and refreshes the data.
					success = Load(planningCohort);
				}
			}
			return success;
		}

		/// <summary>
		/// Whether the current planning cohort is valid.
		/// </summary>
		/// <returns>Whether the current planning cohort is valid.</returns>
		public bool Valid()
		{
			return (planningCohort != null && planningCohort.Valid());
		}

		/// <summary>
		/// Whether the current planning cohort has changes.
		/// A planning cohort must always have changes when used to update a planning cohort.
		/// </summary>
		/// <returns>Whether the current planning cohort has changes.</returns>
		public bool Changed()
		{
			return (planningCohort != null && planningCohort.Changed());
		}

		/// <summary>
		/// Clear change flags.
		/// </summary>
		public void ClearChangeFlags()
		{
			if (planningCohort != null)
			{
				planningCohort.ClearChangeFlags();
			}
		}

		#endregion
	}
}
