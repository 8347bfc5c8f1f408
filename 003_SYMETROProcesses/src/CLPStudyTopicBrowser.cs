/*
 * Searches study topics by name, key stage, NC year, main and additional subject and active state,
 * and deletes a single study topic, both through stored procedures. Construction populates
 * CLPCache and copies the lookup lists and their match-any entries into public fields, which
 * Browse uses in place of null filters. Browse links the three result tables by study_topic_id
 * with DataRelations and wraps them in a CLPStudyTopicSummarys. Delete runs only when the process
 * is writable and the delete permission set allows it, and reports an in-use failure through the
 * StudyTopicDeleteException delegate instead of throwing.
 */
using System.Data;
using System.Runtime.CompilerServices;

namespace SYMETRO.Processes
{
	#region Description
	/// <summary>
	/// Process class for Study Topic Browser.
	/// </summary>
	#endregion Description

	#region ThirdPartyAttribute

	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Permitted)]

	#endregion ThirdPartyAttribute

	public sealed class CLPStudyTopicBrowser : AbstractProcess
	{
        #region Constants

        /// <summary>
        /// Positions of the tables in the data set returned by the browse procedure; Browse reads
        /// them by index, so they must match the order in which the procedure returns its result
        /// sets.
        /// </summary>
        private const int TABLE_STUDY_TOPICS = 0;
        private const int TABLE_STUDY_TOPIC_SUBJECT_TIMES = 1;
        private const int TABLE_STUDY_TOPIC_NCYEAR_LINKS = 2;
        private const int TABLE_COUNT = 3;

		#endregion

		#region Fields
		// Lookups.
		public SYMETRO.Entities.CLPKeyStages KeyStages;
		/// <summary>
		/// The Any entries are what Browse substitutes for a null key stage, NC year, subject or
		/// active filter.
		/// </summary>
		public SYMETRO.Entities.CLPKeyStage KeyStageAny;
		public SYMETRO.Entities.CLPNCYears NCYears;
		public SYMETRO.Entities.CLPNCYear NCYearAny;
		public SYMETRO.Entities.CLPSubjectSummarys Subjects;
		public SYMETRO.Entities.CLPSubjectSummary SubjectAny;
		public SYMETRO.Entities.CLPSubjectSummary SubjectNone;
		public SYMETRO.Entities.CLPActive ActiveAny;
		public SYMETRO.Entities.CLPActive ActiveTrue;
		public SYMETRO.Entities.CLPActive ActiveFalse;

        // Delegates
        public StudyTopicDeleteExceptionDelegate StudyTopicDeleteException;
        #endregion

		#region Methods

        /// <summary>
        /// With no subscriber the in-use exception goes nowhere, and the caller only sees Delete
        /// return false.
        /// </summary>
        private void onStudyTopicDeleteException(DatabaseExceptionDeleteInUse caught)
        {
            if (StudyTopicDeleteException != null)
            {
                StudyTopicDeleteException(caught);
            }
        }
        #endregion Methods

        #region Properties

        /// <summary>
        /// True only when the edit permission set is available and not read-only.
        /// </summary>
        public bool CanCreate
        {
            get
            {
                string permissionSet = "CLPStudyTopic-Edit";
                return SYMETRO.Entities.Cache.ProcessAvailable(permissionSet)
                    && !SYMETRO.Entities.Cache.ProcessReadOnly(permissionSet);
            }
        }

        /// <summary>
        /// Delete checks this as well as ReadOnly, so a caller without the delete permission set
        /// gets false without any database call.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                string permissionSet = "CLPStudyTopic-Delete";
                return SYMETRO.Entities.Cache.ProcessAvailable(permissionSet)
                    && !SYMETRO.Entities.Cache.ProcessReadOnly(permissionSet);
            }
        }

        #endregion properties

        #region Methods

		/// <summary>
		/// Runs once per type before first use, so the exception type is registered a single time
		/// regardless of instance count.
		/// </summary>
		static CLPStudyTopicBrowser()
		{
            // Register exceptions.
            SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteInUse));
            
		}

		/// <summary>
		/// Populate runs first; fillLookups then reads its values from SYMETRO.Entities.CLPCache.
		/// </summary>
		public CLPStudyTopicBrowser()
		{
			CLPCache.Populate();
            this.fillLookups();
		}

        /// <summary>
        /// The fields hold what the cache properties returned at construction time; if a cache
        /// property is later given a new value, these fields keep the old one.
        /// </summary>
        private void fillLookups()
        {
            this.KeyStages = SYMETRO.Entities.CLPCache.KeyStages;
            this.NCYears = SYMETRO.Entities.CLPCache.NCYears;
            this.Subjects = SYMETRO.Entities.CLPCache.Subjects;
            this.KeyStageAny = SYMETRO.Entities.CLPCache.KeyStageAny;
            this.NCYearAny = SYMETRO.Entities.CLPCache.NCYearAny;
            this.SubjectAny = SYMETRO.Entities.CLPCache.SubjectAny;
            this.SubjectNone = SYMETRO.Entities.CLPCache.SubjectNone;
            this.ActiveAny = SYMETRO.Entities.CLPCache.ActiveAny;
            this.ActiveTrue = SYMETRO.Entities.CLPCache.ActiveTrue;
            this.ActiveFalse = SYMETRO.Entities.CLPCache.ActiveFalse;
        }
        
        /// <summary>
        /// A null or empty name becomes Cache.WildcardAny, and each null filter becomes the
        /// matching Any entry, with additionalSubject also defaulting to SubjectAny. For example
        /// Browse(null, null, null, null, null, null) sends WildcardAny and the codes of the Any
        /// entries, each passed through ReplaceWildcards.
        /// </summary>
        [DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPStudyTopicBrowser_Browse")]
		[MethodImpl( MethodImplOptions.NoInlining )]
		public SYMETRO.Entities.CLPStudyTopicSummarys Browse(
            string name, 
            SYMETRO.Entities.CLPKeyStage keyStage,
            SYMETRO.Entities.CLPNCYear ncyear,
            SYMETRO.Entities.CLPSubjectSummary mainSubject,
            SYMETRO.Entities.CLPSubjectSummary additionalSubject,
            SYMETRO.Entities.CLPActive active)
		{
			// Replace null name with match any filter, in case it's chucked at the db as it is.
			if ( name == null || name == string.Empty)
			{
				name = SYMETRO.Entities.Cache.WildcardAny;
			}

			// Replace null parameters with match anys.
			if ( keyStage == null )
			{
				keyStage = this.KeyStageAny;
			}
            if (ncyear == null)
            {
                ncyear = this.NCYearAny;
            }
            if ( mainSubject == null )
			{
				mainSubject = this.SubjectAny;
			}
            if ( additionalSubject == null )
            {
                additionalSubject = this.SubjectAny;
            }
			if ( active == null )
			{
				active = this.ActiveAny;
			}
		
			// Create database command.
			IDbCommand sqlCommand = base.createDatabaseCommandFromAttribute();
			sqlCommand.CommandType = CommandType.StoredProcedure;

			// Set up the command object.
			DatabaseCommandCreator.addCommandParameter(sqlCommand, "@name", base.ReplaceWildcards(name));
			// Each filter is sent as its Code, which is why nulls must be replaced first: a null
			// lookup would throw on .Code.
			DatabaseCommandCreator.addCommandParameter(sqlCommand, "@keystage", base.ReplaceWildcards(keyStage.Code));
            DatabaseCommandCreator.addCommandParameter(sqlCommand, "@ncyear", base.ReplaceWildcards(ncyear.Code));
			DatabaseCommandCreator.addCommandParameter(sqlCommand, "@main_subject", base.ReplaceWildcards(mainSubject.Code));
            DatabaseCommandCreator.addCommandParameter(sqlCommand, "@additional_subject", base.ReplaceWildcards(additionalSubject.Code));
			DatabaseCommandCreator.addCommandParameter(sqlCommand, "@active", base.ReplaceWildcards(active.Code));

			// Retrieve data from the database.
			DataSet dataSet = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataSet(sqlCommand);

			//Add relations
			DataRelation dataRelationSubjectTime = new DataRelation("StudyTopicSubjectTimeDataRelation",
				dataSet.Tables[TABLE_STUDY_TOPICS].Columns["study_topic_id"],
				dataSet.Tables[TABLE_STUDY_TOPIC_SUBJECT_TIMES].Columns["study_topic_id"]);
			// Adding a relation built with this constructor also adds a unique constraint on the
			// parent study_topic_id and a foreign key on the child column, so a duplicate topic id
			// or a child row with no parent topic makes Add throw.
			dataSet.Relations.Add(dataRelationSubjectTime);

            DataRelation dataRelationNCYear = new DataRelation("StudyTopicNCYearDataRelation",
				dataSet.Tables[TABLE_STUDY_TOPICS].Columns["study_topic_id"],
				dataSet.Tables[TABLE_STUDY_TOPIC_NCYEAR_LINKS].Columns["study_topic_id"]);
			// Both relations are passed with the topics table so the summaries can reach each
			// topic's subject-time and NC year rows.
			dataSet.Relations.Add(dataRelationNCYear);

            // Return collection of study topic summarys.
            return new SYMETRO.Entities.CLPStudyTopicSummarys(dataSet.Tables[TABLE_STUDY_TOPICS],dataRelationSubjectTime,dataRelationNCYear);

		}

		/// <summary>
		/// Returns false without a database call when read-only, lacking CanDelete, or given null;
		/// an in-use error goes to onStudyTopicDeleteException and also yields false, while other
		/// exceptions propagate.
		/// </summary>
		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPStudyTopicBrowser_Delete")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Delete( SYMETRO.Entities.CLPStudyTopicSummary studyTopicSummary )
		{
			bool goodDelete = false;

			if ( !(base.ReadOnly) && CanDelete && studyTopicSummary != null )
			{
				// Create database command.
				IDbCommand sqlCommand = base.createDatabaseCommandFromAttribute();
				sqlCommand.CommandType = CommandType.StoredProcedure;

				// Set up the command object.
				DatabaseCommandCreator.addCommandParameter( sqlCommand, "@study_topic_id", studyTopicSummary.StudyTopicID );

                // Execute command, handling db exceptions.
                try
                {
					using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
					{
						SYMETRO.Entities.Cache.CurrentDatabase.ExecuteNoResult(sqlCommand);
						// goodDelete is set only after Commit returns without an exception.
						databaseTransaction.Commit();
						goodDelete = true;
					}
				}
                catch (DatabaseExceptionDeleteInUse exception)
                {
                    // Call the delegate if subscribed.
                    onStudyTopicDeleteException(exception);
                }
            }

			return goodDelete;
		}

		#endregion Methods
	}
}
