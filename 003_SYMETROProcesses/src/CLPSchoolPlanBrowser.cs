/*
 * Lists school plans and deletes them one at a time through stored procedures, with create and
 * delete gated by one process permission. The constructor populates the caches and copies the
 * academic-year lookups, and Browse uses the "any" year as its default filter. Delete reports
 * in-use and required-value database failures through the SchoolPlanDeleteException delegate
 * instead of throwing, and returns whether its transaction committed.
 */
using System.Data;
using SYMETRO.Entities;
using DatabaseCommandCreator;
using System.Runtime.CompilerServices;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Summary description for CLPSchoolPlanBrowser.
	/// </summary>
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.Forbidden)]
    public sealed class CLPSchoolPlanBrowser : AbstractProcess
    {
		#region Instance Variables

		public CLPAcademicYears AcademicYears;
        /// <summary>
        /// Used by Browse whenever the caller passes no academic year.
        /// </summary>
        public CLPAcademicYear AcademicYearAny;

		#endregion

		#region Delegates and Events

        public SchoolPlanDeleteExceptionDelegate SchoolPlanDeleteException;

		/// <summary>
		/// Invokes the delegate only when a handler is attached; with none, the caught exception
		/// goes unreported and Delete simply returns false.
		/// </summary>
		private void onSchoolPlanDeleteException(DatabaseException caught)
		{
			if (SchoolPlanDeleteException != null)
				SchoolPlanDeleteException(caught);
		}

		#endregion

        #region Helper Properties

		public bool CanCreate{get{return canCreateDelete;}}
		public bool CanDelete{get{return canCreateDelete;}}
		/// <summary>
		/// Create and delete share one rule: the process must be available and not read-only.
		/// </summary>
		private bool canCreateDelete 
		{
			get
			{
				string process = "CLPSchoolPlan-CreateDelete";
				return Cache.ProcessAvailable(process) && !Cache.ProcessReadOnly(process);
			}
		}
		#endregion

		#region Class Methods & constructors

		/// <summary>
		/// Runs once per type, before any instance exists, to register the two delete exception
		/// types.
		/// </summary>
		static CLPSchoolPlanBrowser()
		{
            //register the custom exceptions/relationships
            DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteInUse));
            DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteRequired));
		}

		/// <summary>
		/// Constructor
		/// </summary>
        public CLPSchoolPlanBrowser()
		{
			// Both caches are populated first because fillLookups reads its values from CLPCache.
			LookupCache.Populate();
			CLPCache.Populate();
			fillLookups();
		}

		/// <summary>
		/// sets the various lookups used in this process by referencing the cache
		/// </summary>
		private void fillLookups()
		{
			this.AcademicYears = CLPCache.AcademicYears;
            this.AcademicYearAny = CLPCache.AcademicYearAny;
		}

		#endregion
		
		#region Functions & Methods

        [DatabaseCommand("symetro.clp_pix_CLPSchoolPlanBrowser_Browse")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CLPSchoolPlanSummarys Browse(string name, CLPAcademicYear academicYear)
        {

            // initialize the parameters
            if (name == null || name == string.Empty) name = Cache.WildcardAny;
            // A null or empty name becomes the wildcard and a null year becomes AcademicYearAny,
            // so both parameters always get a value.
            if (academicYear == null)  academicYear = this.AcademicYearAny;

            IDbCommand command = createDatabaseCommandFromAttribute();
            command.CommandType = CommandType.StoredProcedure;
            addCommandParameter(command, "@name", this.ReplaceWildcards(name));
            addCommandParameter(command, "@academic_year_id", academicYear.AcademicYearIDAttribute);

            DataTable resultTable = Cache.CurrentDatabase.RetrieveDataTable(command);
            return new CLPSchoolPlanSummarys(resultTable);
        }

		[DatabaseCommand("symetro.clp_pix_CLPSchoolPlanBrowser_Delete")]
        [MethodImpl(MethodImplOptions.NoInlining)]
		public bool Delete(CLPSchoolPlanSummary schoolPlanSummary)
		{
			bool transactionCompleted = false;

			// A read-only process, missing permission or null summary skips the database and
			// returns false.
			if(!this.ReadOnly && this.CanDelete && schoolPlanSummary != null)
			{
                //build the database command
				IDbCommand command = createDatabaseCommandFromAttribute();
				command.CommandType = CommandType.StoredProcedure;
				addCommandParameter(command, "@school_plan_id", schoolPlanSummary.SchoolPlanIDAttribute);

				try
				{
					// If ExecuteNoResult throws, Commit and the flag assignment are skipped, so
					// the method returns false.
					using(DatabaseTransaction transaction = new DatabaseTransaction())
					{
						//delete the entry
						Cache.CurrentDatabase.ExecuteNoResult(command);

						//data changed - commit
						transaction.Commit();
						transactionCompleted = true;
					}
				}
				catch (DatabaseExceptionDeleteInUse caught)
				{
                    //notify the UI and continue to let it refresh itself
					onSchoolPlanDeleteException(caught);
				}
				//a value is required (not nullable as such) - show a more precise error message
				catch (DatabaseExceptionDeleteRequired caught)
				{
					// Only these two exception types are caught; any other exception propagates to
					// the caller.
					onSchoolPlanDeleteException(caught);
				}
			}

			return transactionCompleted;
		}

		#endregion
	}
}
