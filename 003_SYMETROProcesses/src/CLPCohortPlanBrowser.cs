using System.Data;
using System.Runtime.CompilerServices;

using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Provides a list of CLP Cohort Plans that can be browsed and filtered
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.PublicClass)]
	public sealed class CLPCohortPlanBrowser : AbstractProcess
	{
		/// <summary>
		/// Filled from the shared cache, so Populate must run first.
		/// </summary>
		public CLPAcademicYears AcademicYears;
		public CLPAcademicYear AcademicYearAny;

		public CLPPlanningCohortSummarys PlanningCohorts;
		public CLPPlanningCohortSummary PlanningCohortAny;

		public CLPCohortPlanBrowser()
		{
			CLPCache.Populate();
			fillLookups();
		}

		private void fillLookups()
		{
			AcademicYears	  = SYMETRO.Entities.CLPCache.AcademicYears;
			PlanningCohorts	  = SYMETRO.Entities.CLPCache.PlanningCohorts;

			AcademicYearAny   = SYMETRO.Entities.CLPCache.AcademicYearAny;
			PlanningCohortAny = SYMETRO.Entities.CLPCache.PlanningCohortAny;
		}

		/// <summary>
		/// Return list of CLP Cohort Plans filtered by the specified criteria
		/// </summary>
		/// <param name="name">Text that the cohort plan name must contain.</param>
		/// <param name="academicYear">The academic year.</param>
		/// <param name="planningCohort">The planning cohort.</param>
		/// <returns>CLPCohortPlanSummarys object containing collection of CLPCohortPlanSummary</returns>
		[MethodImpl(MethodImplOptions.NoInlining), DatabaseCommand("symetro.clp_pix_CLPCohortPlanBrowser_Browse")]
		public CLPCohortPlanSummarys Browse(string name, CLPAcademicYear academicYear, CLPPlanningCohortSummary planningCohort)
		{
			// Apply defaults
			if (name == null || name == string.Empty)
				name = Cache.WildcardAny;

			// Null filters become the "any" entries so the search is unrestricted on that field.
			if (academicYear == null)
				academicYear = AcademicYearAny;

			if (planningCohort == null)
				planningCohort = PlanningCohortAny;


			// Any use of literal 'ANY' replaced with SQL wildcard '%'
			IDbCommand command = createDatabaseCommandFromAttribute();
			command.CommandType = CommandType.StoredProcedure;

			addCommandParameter(command, "@name",                   base.ReplaceWildcards(name));
			// The academic year is passed by its ID attribute rather than through the wildcard
			// replacement used for text filters.
			addCommandParameter(command, "@academic_year_id",		academicYear.AcademicYearIDAttribute);

			// The "any" cohort is matched by its display text and mapped to the wildcard; any
			// other name is sent as the cohort to match.
			string cohortName = planningCohort.Name == SYMETRO.Entities.CLPCache.AnyText ? Cache.WildcardAny : planningCohort.Name;
			addCommandParameter(command, "@planning_cohort", base.ReplaceWildcards(cohortName));

			DataTable dataTable = Cache.CurrentDatabase.RetrieveDataTable(command);
			return new CLPCohortPlanSummarys(dataTable);
		}
	}
}
