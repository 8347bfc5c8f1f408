using System;
using System.Data;
using System.Runtime.CompilerServices;
using DatabaseCommandCreator;
using SYMETRO.Entities;
using BaseInterfaces;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Browses CLP subjects.
	/// </summary>
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.ThirdParty)]
	public sealed class CLPSubjectBrowser : AbstractProcess
	{
		#region Properties

		/// <summary>
		/// Gets and sets the NC years in which this subject is running.
		/// </summary>
		public CLPNCYears NCYears;

		/// <summary>
		/// Gets and sets the list entry representing no NC year.
		/// </summary>
		public CLPNCYear NCYearAny;

		/// <summary>
		/// Gets and sets the active flag - represents Active All;
		/// </summary>
		public CLPActive ActiveAny;

		/// <summary>
		/// Gets and sets the active flag - represents Active True;
		/// </summary>
		public CLPActive ActiveTrue;

		/// <summary>
		/// Gets and sets the active flag - represents Active False.
		/// </summary>
		public CLPActive ActiveFalse;

		/// <summary>
		/// Delegate to handle Subject Delete Exception.
		/// </summary>
		public SubjectDeleteExceptionDelegate SubjectDeleteException;


		/// <summary>
		/// Delegate to handle Subject Delete Linked To Intervention Exception.
		/// </summary>
		public SubjectDeleteLinkedInterventionExceptionDelegate SubjectDeleteLinkedInterventionExceptionException;

		/// <summary>
		/// Calls the Subject Delete Exception delegate.
		/// </summary>
		/// <param name="exception">The exception</param>
		void onSubjectDeleteException(DatabaseExceptionDeleteInUse exception)
		{
			// only do if delegate is not null
			if (SubjectDeleteException != null)
			{
				// Callers learn of a blocked delete only through these delegates; with none
				// assigned, the failure is swallowed and Delete just returns false.
				SubjectDeleteException(exception);
			}
		}

		/// <summary>
		/// Calls the Subject Delete Linked To Intervention Exception delegate.
		/// </summary>
		/// <param name="exception">The exception</param>
		void onSubjectDeleteLinkedInterventionException(DatabaseExceptionDeleteSubjectLinkedToIntervention exception)
		{
			// only do if delegate is not null
			if (SubjectDeleteLinkedInterventionExceptionException != null)
			{
				SubjectDeleteLinkedInterventionExceptionException(exception);
			}
		}


		#endregion Properties

		#region Constuctor
		/// <summary>
		/// Static constructor for CLPSubjectBrowser class.
		/// </summary>
		static CLPSubjectBrowser()
		{
			// register exceptions to throw
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteInUse));
			// Registering these types at type load lets database errors come back as these
			// exception classes, which Delete catches by type.
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteSubjectLinkedToIntervention));
		}

		/// <summary>
		/// Constructor for this class.
		/// Calls the base class's constructor first, to populate the caches.
		/// </summary>
		public CLPSubjectBrowser()
		{
			// Both caches must be populated before fillLookups, which copies the cached lookup
			// lists into this browser's fields.
			LookupCache.Populate();
			CLPCache.Populate();
			fillLookups();
		}

		/// <summary>
		/// Assigns the NC year, active year list and active true and false from the cache to the local field.
		/// </summary>
		private void fillLookups()
		{
			NCYears = CLPCache.NCYears;
			NCYearAny = CLPCache.NCYearAny;
			ActiveAny = CLPCache.ActiveAny;
			ActiveTrue = CLPCache.ActiveTrue;
			ActiveFalse = CLPCache.ActiveFalse;
		}

		#endregion Constructor

		#region Public Methods

		////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Browse subjects from database.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="ncYear">NCYear.</param>
		/// <param name="active">Active.</param>
		/// <returns>CLPSubjectSummarys.</returns>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectBrowser_Browse")]
		public CLPSubjectSummarys Browse(string title, CLPNCYear ncYear, CLPActive active)
		{
			// An empty or null title is widened to the "any" wildcard, so a blank search returns
			// every title rather than none.
			if (title == null || title == string.Empty)
			{
				title = Cache.WildcardAny;
			}
			// A null year or active filter falls back to the cached "any" entry, so the Code reads
			// below never see null.
			if (ncYear == null)
			{
				ncYear = NCYearAny;
			}
			if (active == null)
			{
				active = ActiveAny;
			}

			// create command from attribute
			IDbCommand cmd = createDatabaseCommandFromAttribute();
			cmd.CommandType = CommandType.StoredProcedure;
			// Each filter goes through ReplaceWildcards before it reaches the procedure, including
			// the "any" defaults chosen above.
			DatabaseCommandCreator.addCommandParameter(cmd, "@title", ReplaceWildcards(title));
			DatabaseCommandCreator.addCommandParameter(cmd, "@ncyear", ReplaceWildcards(ncYear.Code));
			DatabaseCommandCreator.addCommandParameter(cmd, "@active", ReplaceWildcards(active.Code));

			// retrieve results
			DataTable table = Cache.CurrentDatabase.RetrieveDataTable(cmd);
			return new CLPSubjectSummarys(table);
		}

		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Deletes a subject record from the database.
		/// </summary>
		/// <param name="subjectSummary">The subject summary to delete.</param>
		/// <returns>The results of the delete.</returns>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectBrowser_Delete")]
		public bool Delete(CLPSubjectSummary subjectSummary)
		{
			// returned result
			bool isDeleted = false;

			// check if read only
			if (!ReadOnly && subjectSummary != null)
			{
				// create command from attribute
				IDbCommand cmd = createDatabaseCommandFromAttribute();
				cmd.CommandType = CommandType.StoredProcedure;
				DatabaseCommandCreator.addCommandParameter(cmd, "@subject_code_id", subjectSummary.SubjectCodeID);

				// The linked-to-intervention case is caught before the general in-use case; if it
				// derives from the in-use type, reversing the order would route it to the wrong
				// handler.
				try
				{
					using (DatabaseTransaction transaction = new DatabaseTransaction())
					{
						// retrieve results
						Cache.CurrentDatabase.ExecuteNoResult(cmd);
						// The cached subject list is updated only after a successful commit, so a
						// failed delete leaves the cache unchanged.
						transaction.Commit();

						// remove from the list
						CLPCache.Subjects.Remove(subjectSummary);

						// return true
						isDeleted = true;
					}
				}
				catch (DatabaseExceptionDeleteSubjectLinkedToIntervention ex)
				{
					onSubjectDeleteLinkedInterventionException(ex);
				}
				catch (DatabaseExceptionDeleteInUse ex)
				{
					onSubjectDeleteException(ex);
				}
			}

			// False means read-only mode, a null summary, or a delete refused by the database.
			return isDeleted;
		}

        ////////////////////////////////////////////////////////////////////////
        #endregion Public Methods
	}
}
