using System.Data;
using System.Runtime.CompilerServices;
using DatabaseCommandCreator;
using SYMETRO.Entities;
using BaseInterfaces;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Browses CLP subject plans.
	/// </summary>
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.ThirdParty)]
	public sealed class CLPSubjectPlanBrowser : AbstractProcess
	{
		#region Properties

		/// <summary>
		/// Gets and sets the academic years in which this subject is running.
		/// </summary>
		public CLPAcademicYears AcademicYears;

		/// <summary>
		/// Gets and sets the list entry representing no academic year.
		/// </summary>
		public CLPAcademicYear AcademicYearAny;

		/// <summary>
		/// Gets and sets the subjects in which this cohort is running.
		/// </summary>
		public CLPSubjectSummarys Subjects;

		/// <summary>
		/// Gets and sets the list entry representing no subject.
		/// </summary>
		public CLPSubjectSummary SubjectAny;

		#endregion Properties

		#region Constructor
		/// <summary>
		/// Constructor for CLPSubjectPlanBrowser class.
		/// </summary>
		public CLPSubjectPlanBrowser()
		{
			// The cache must be populated before fillLookups copies its academic years and
			// subjects.
			CLPCache.Populate();
			fillLookups();
		}

		/// <summary>
		/// Assigns the academic years and subjects from the cache to the local fields.
		/// </summary>
		private void fillLookups()
		{
			AcademicYears = CLPCache.AcademicYears;
			Subjects = CLPCache.Subjects;
			AcademicYearAny = CLPCache.AcademicYearAny;
			SubjectAny = CLPCache.SubjectAny;
		}

		#endregion Constructor

		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Browses from the database.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="academicYear">The academic year.</param>
		/// <param name="subject">The subject.</param>
		/// <returns>CLPSubjectPlanSummarys.</returns>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		[DatabaseCommandAttribute("symetro.clp_pix_CLPSubjectPlanBrowser_Browse")]
		public CLPSubjectPlanSummarys Browse(string name, CLPAcademicYear academicYear, CLPSubjectSummary subject)
		{
			// Blank names and null filters fall back to the "any" wildcard entries, so a call with
			// no filters lists every plan.
			if (name == null || name == string.Empty)
			{
				name = Cache.WildcardAny;
			}
			if (academicYear == null)
			{
				academicYear = AcademicYearAny;
			}
			if (subject == null)
			{
				subject = SubjectAny;
			}

			// create command from attribute
			IDbCommand cmd = createDatabaseCommandFromAttribute();
			cmd.CommandType = CommandType.StoredProcedure;
			DatabaseCommandCreator.addCommandParameter(cmd, "@name", ReplaceWildcards(name));
			// The academic year is passed as its ID without wildcard replacement, unlike the name
			// and subject code.
			DatabaseCommandCreator.addCommandParameter(cmd, "@academic_year_id", academicYear.AcademicYearIDAttribute);
			DatabaseCommandCreator.addCommandParameter(cmd, "@subject", ReplaceWildcards(subject.Code));

			// retrieve results
			DataTable table = Cache.CurrentDatabase.RetrieveDataTable(cmd);
			return new CLPSubjectPlanSummarys(table);
		}
		
	}
}
