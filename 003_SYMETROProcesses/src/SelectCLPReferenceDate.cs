namespace SYMETRO.Processes
{
	/// <summary>
	/// Process for selecting <see cref="SYMETRO.Entities.CLPReferenceDate"/>s in a <see cref="SYMETRO.Entities.CLPAcademicYear"/>.
	/// </summary>
	public sealed class SelectCLPReferenceDate : AbstractProcess
	{
		#region Constructors

		/// <summary>
		///   Constructs an instance of the process for a <paramref name="academicYear"/>.
		/// </summary>
		public SelectCLPReferenceDate(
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
				// Passing true is the only difference from SelectCLPLinearDate. The result is
				// still recomputed from the cache on each call.
				return SYMETRO.Entities.CLPCache.LinearDates.Intersection(this.academicYear, true);
			}
		}
		#endregion Accessors

		#region Defintion

		private SYMETRO.Entities.CLPAcademicYear academicYear;
		#endregion Defintion
	}
}
