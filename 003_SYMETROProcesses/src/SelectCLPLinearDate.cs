namespace SYMETRO.Processes
{
	/// <summary>
	/// Process for selecting <see cref="SYMETRO.Entities.CLPLinearDate"/>s in a <see cref="SYMETRO.Entities.CLPAcademicYear"/>.
	/// </summary>
	public sealed class SelectCLPLinearDate : AbstractProcess
	{
		#region Constructors

		/// <summary>
		///   Constructs an instance of the process for a <paramref name="academicYear"/>.
		/// </summary>
		public SelectCLPLinearDate(
			SYMETRO.Entities.CLPAcademicYear academicYear)
		{
			// The cache is populated here, because LinearDates reads from it on every access.
			CLPCache.Populate();
			this.academicYear = academicYear;
		}
		#endregion Constructors

		#region Accessors
		
		/// <summary>
		///   Gets the <see cref="CLPAcademicYear"/> document the request pertains to.
		/// </summary>
		public SYMETRO.Entities.CLPAcademicYear AcademicYear
		{
			get { return this.academicYear; }
		}

		/// <summary>
		///   Gets the <see cref="CLPLinearDates"/> which are a part of
		///   the <see cref="CLPAcademicYear"/> document the request pertains to.
		/// </summary>
		public SYMETRO.Entities.CLPLinearDates LinearDates
		{
			get 
			{
				// The result is recomputed from the cache on each call, so it reflects later
				// changes to the cache. Passing false here is the only difference from
				// SelectCLPReferenceDate.
				return SYMETRO.Entities.CLPCache.LinearDates.Intersection(this.academicYear, false);
			}
		}
		#endregion Accessors

		#region Defintion

		private SYMETRO.Entities.CLPAcademicYear academicYear;
		#endregion Defintion
	}
}
