/*
 * Lists planning cohorts with their NC year links, filtered by name, NC year and active flag, and
 * deletes a cohort by ID. Lookup values are copied from the CLP cache when the object is built, so
 * callers can use them as filter choices. A delete that succeeds also removes the cohort from the
 * cached cohort list. A delete rejected as in use is reported through
 * PlanningCohortDeleteException instead of being thrown.
 */
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using DatabaseCommandCreator;
using SYMETRO.Entities;

namespace SYMETRO.Processes {
    [ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.NotPublished)]
    public sealed class CLPPlanningCohortBrowser : AbstractProcess {
        private const int TABLE_PLANNING_COHORT = 0;
        private const int TABLE_PLANNING_COHORT_NCYEAR_LINKS = 1;

        public CLPNCYears NCYears;
        public CLPNCYear NCYearAny;
        public CLPActive ActiveAny;
        public CLPActive ActiveTrue;
        public CLPActive ActiveFalse;

        public PlanningCohortDeleteExceptionDelegate PlanningCohortDeleteException;

        /// <summary>
        /// Runs once per type, before the first instance is created, registering the in-use
        /// exception type that Delete catches.
        /// </summary>
        static CLPPlanningCohortBrowser() {
            DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteInUse));
        }
        public CLPPlanningCohortBrowser() {
            LookupCache.Populate();
            CLPCache.Populate();
            this.fillLookups();
        }
        /// <summary>
        /// Copies references from the already populated CLP cache, so the constructor must populate
        /// the cache before calling this.
        /// </summary>
        private void fillLookups() {
            NCYears = CLPCache.NCYears;
            NCYearAny = CLPCache.NCYearAny;
            ActiveAny = CLPCache.ActiveAny;
            ActiveTrue = CLPCache.ActiveTrue;
            ActiveFalse = CLPCache.ActiveFalse;
        }

        [DatabaseCommand("symetro.clp_pix_CLPPlanningCohortBrowser_Browse")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CLPPlanningCohortSummarys Browse(string name, CLPNCYear ncYear, CLPActive active) {
            if (name == null || name == string.Empty) {
                name = Cache.WildcardAny;
            }
            if (ncYear == null) {
                ncYear = this.NCYearAny;
            }
            if (active == null) {
                active = this.ActiveAny;
            }

            IDbCommand dbCommand = createDatabaseCommandFromAttribute();
            dbCommand.CommandType = CommandType.StoredProcedure;
            addCommandParameter(dbCommand, "@name", base.ReplaceWildcards(name));
            addCommandParameter(dbCommand, "@ncyear", base.ReplaceWildcards(ncYear.Code));
            addCommandParameter(dbCommand, "@active", base.ReplaceWildcards(active.Code));

            DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(dbCommand);

            DataTable tblPlanningCohorts = dataSet.Tables[TABLE_PLANNING_COHORT];
            // Created with constraints, so every link row must match a cohort row by
            // planning_cohort_id.
            DataRelation planningCohortNCYearsRel = new DataRelation("PlanningCohortNCYearDataRelation",
                dataSet.Tables[TABLE_PLANNING_COHORT].Columns["planning_cohort_id"],
                dataSet.Tables[TABLE_PLANNING_COHORT_NCYEAR_LINKS].Columns["planning_cohort_id"]);
            dataSet.Relations.Add(planningCohortNCYearsRel);

            return new CLPPlanningCohortSummarys(tblPlanningCohorts, planningCohortNCYearsRel);
        }
        [DatabaseCommand("symetro.clp_pix_CLPPlanningCohortBrowser_Delete")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Delete(CLPPlanningCohortSummary planningCohortSummary) {
            bool wasDeleted = false;
            if (!base.ReadOnly && planningCohortSummary != null) {
                IDbCommand dbCommand = createDatabaseCommandFromAttribute();
                dbCommand.CommandType = CommandType.StoredProcedure;
                addCommandParameter(dbCommand, "@planning_cohort_id", planningCohortSummary.PlanningCohortID);
                try {
                    using (DatabaseTransaction transaction = new DatabaseTransaction()) {
                        Cache.CurrentDatabase.ExecuteNoResult(dbCommand);
                        transaction.Commit();
                        CLPCache.PlanningCohorts.Remove(planningCohortSummary);
                        wasDeleted = true;
                    }
                } catch (DatabaseExceptionDeleteInUse caught) {
                    onPlanningCohortDeleteException(caught);
                }
            }
            return wasDeleted;
        }
        private void onPlanningCohortDeleteException(DatabaseExceptionDeleteInUse caught) {
            if (PlanningCohortDeleteException != null) {
                PlanningCohortDeleteException(caught);
            }
        }
    }
}
