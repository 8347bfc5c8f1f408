/*
 * Loads one existing CLP class, with its NC years, supervisors and students, as it stood on a
 * reference date fixed at construction. The constructor fills the lookup and CLP caches. Load then
 * fetches five tables in one call, links class rows to their NC-year and supervisor rows, and
 * builds the class from the first class row.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;

using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Retrieve and manage the details of an existing CLP class
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.PublicClass)]
	public sealed class CLPClassDetail : AbstractProcess
	{
		#region Constants for tables

		/// <summary>
		/// Positions of the result sets in the order the load procedure returns them.
		/// </summary>
		private const int TABLE_CLASS              = 0;
		private const int TABLE_CLASS_NCYEARS      = 1;
		private const int TABLE_SUPERVISORS        = 2;
		private const int TABLE_EMPLOYEES	       = 3;
		private const int TABLE_STUDENTS	       = 4;
		private const int TABLE_COUNT		       = 5;

		#endregion /* Constants for tables */

		private CLPClass _class;
		private DateTime referenceDate;

		public CLPClassDetail(DateTime referenceDate)
		{
			LookupCache.Populate();
			CLPCache.Populate();

			this.referenceDate = referenceDate;
		}

		public CLPClass Class              { get { return _class; } }
		public DateTime ReferenceDate      { get { return referenceDate; } }

		[MethodImpl(MethodImplOptions.NoInlining), DatabaseCommand("symetro.clp_pix_CLPClassDetail_Load")]
		public bool Load(IIDEntity iidEntity)
		{
			bool _loaded = false;

			if (iidEntity != null && iidEntity.ID > 0)
			{
				IDbCommand command = createDatabaseCommandFromAttribute();
				command.CommandType	= CommandType.StoredProcedure;

				addCommandParameter(command, "@base_group_id", iidEntity.ID);
				addCommandParameter(command, "@effective_date", referenceDate);

				DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(command);
				CLPEmployeeSummarys supervisors= new CLPEmployeeSummarys(dataSet.Tables[TABLE_EMPLOYEES]);


				// The final false creates no constraints, so child rows need no matching parent
				// key for the relation to be added.
				DataRelation ncYearsRelation = new DataRelation("ClassNCYearDataRelation", dataSet.Tables[TABLE_CLASS].Columns["base_group_id"], dataSet.Tables[TABLE_CLASS_NCYEARS].Columns["class_id"], false);
				dataSet.Relations.Add(ncYearsRelation);

				DataRelation supervisorRelation = new DataRelation("ClassSupervisorDataRelation", dataSet.Tables[TABLE_CLASS].Columns["base_group_id"], dataSet.Tables[TABLE_SUPERVISORS].Columns["base_group_id"], false);
				dataSet.Relations.Add(supervisorRelation);

				// Only the first class row is used; at least one must come back, since Rows[0] is
				// read without a check.
				_class = new CLPClass(dataSet.Tables[TABLE_CLASS].Rows[0], dataSet.Tables[TABLE_STUDENTS], ncYearsRelation, supervisorRelation, supervisors);
				_class.ClearChangeFlags();

				_loaded = true;
			}

			// A null entity or an ID of zero or less gives a new empty class, so Class is not null
			// after Load returns.
			if (!_loaded)
				_class= new CLPClass();

			return _loaded;
		}
	}
}
