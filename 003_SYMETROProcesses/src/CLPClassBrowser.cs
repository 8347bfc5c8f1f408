using System.Data;
using System.Runtime.CompilerServices;

using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Provides a list of CLP Classes that can be browsed and filtered
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.PublicClass)]
	public sealed class CLPClassBrowser : AbstractProcess
	{
		/// <summary>
		/// Lookup lists come from the shared cache, so all browsers see the same objects.
		/// </summary>
		public CLPSubjectSummarys Subjects;
		public CLPSubjectSummary SubjectAny;
		public CLPSubjectSummary SubjectNone;

		public CLPActive ActiveAny;
		public CLPActive ActiveTrue;
		public CLPActive ActiveFalse;

		public CLPClassBrowser()
		{
			CLPCache.Populate();
			fillLookups();
		}

		/// <summary>
		/// Must run after CLPCache.Populate, otherwise the cache properties are not yet loaded.
		/// </summary>
		private void fillLookups()
		{
			Subjects       = SYMETRO.Entities.CLPCache.Subjects;
			SubjectAny     = SYMETRO.Entities.CLPCache.SubjectAny;
			SubjectNone    = SYMETRO.Entities.CLPCache.SubjectNone;
			ActiveAny      = SYMETRO.Entities.CLPCache.ActiveAny;
			ActiveTrue     = SYMETRO.Entities.CLPCache.ActiveTrue;
			ActiveFalse    = SYMETRO.Entities.CLPCache.ActiveFalse;
		}

		/// <summary>
		/// Return list of CLP classs filtered by the specified criteria
		/// </summary>
		/// <param name="name">Text that the CLP Class name must contain.</param>
		/// <param name="subject">The subject the CLP Class is linked to</param>
		/// <param name="active">Indicates whether to return active/historic/both classs</param>
		/// <returns>CLPClassSummarys object containing collection of CLPClassSummary</returns>
		[MethodImpl(MethodImplOptions.NoInlining), DatabaseCommand("symetro.clp_pix_CLPClassBrowser_Browse")]
		public CLPClassSummarys Browse(string name, CLPSubjectSummary subject, CLPActive active)
		{
			// Apply defaults
			if (name == null || name == string.Empty)
				name = Cache.WildcardAny;

			// A null filter falls back to the "any" entry so an empty search returns everything.
			if (subject == null)
				subject = SubjectAny;

			if (active == null)
				active = ActiveAny;


			// Any use of literal 'ANY' replaced with SQL wildcard '%'
			IDbCommand command = createDatabaseCommandFromAttribute();
			command.CommandType = CommandType.StoredProcedure;

			// ReplaceWildcards turns the "any" marker into the SQL wildcard so the procedure can
			// use LIKE matching.
			addCommandParameter(command, "@name",      base.ReplaceWildcards(name));
			addCommandParameter(command, "@subject",   base.ReplaceWildcards(subject.Code));
			addCommandParameter(command, "@active",    base.ReplaceWildcards(active.Code));

			DataTable dataTable = Cache.CurrentDatabase.RetrieveDataTable(command);
			return new CLPClassSummarys(dataTable);
		}
	}
}
