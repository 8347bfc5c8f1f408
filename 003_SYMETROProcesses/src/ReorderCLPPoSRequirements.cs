namespace SYMETRO.Processes
{
	/// <summary>
	///   A <see cref="AbstractProcess">process</see> used for Reordering
	///   the child <see cref="CLPPoSRequirement">PoSRequirements</see>
	///   for a specific <see cref="CLPProgrammeOfStudy">ProgrammeOfStudy</see> or <see cref="CLPPoSHeading">PoSHeading</see>.
	/// </summary>
	/// <remarks>
	///   As reordering the children of a strategy is atomic the process will
	///   allow the reordering of only a single set of child items at a time.
	/// </remarks>
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.Never)]
	public sealed class ReorderCLPPoSRequirements : AbstractProcess
	{
		/// <summary>
		/// Only the parent and the collection supplied through one constructor are set, and the
		/// others stay null. Every step below checks for null, so that a single set of children is
		/// reordered per instance.
		/// </summary>
		private SYMETRO.Entities.CLPProgrammeOfStudy programmeOfStudy;
		private SYMETRO.Entities.CLPPoSHeading posHeading;
		private SYMETRO.Entities.CLPPoSHeadings posHeadings;
		private SYMETRO.Entities.CLPPoSRequirements posRequirements;
		#region Constructors

		private ReorderCLPPoSRequirements()
		{
			// Every public constructor chains here, so the shared cache is populated before any
			// collection is reordered or the cache is updated in Save.
			CLPCache.Populate();
		}

		/// <summary>
		///   Constructs an instance of the process for reordering 
		///   <paramref name="headingsForReordering"/> against their
		///   assocaited <paramref name="programmeOfStudy"/>.
		/// </summary>
		/// <param name="programmeOfStudy">
		///   The <see cref="CLPProgrammeOfStudy"/> against which
		///   the headings are to be reordered.
		/// </param>
		/// <param name="headingsForReordering">
		///   The <see cref="CLPPoSHeadings"/> to be reordered.
		/// </param>
		public ReorderCLPPoSRequirements(
			SYMETRO.Entities.CLPProgrammeOfStudy programmeOfStudy,
			SYMETRO.Entities.CLPPoSHeadings headingsForReordering) : this()
		{
			this.programmeOfStudy = programmeOfStudy;
			this.posHeadings = headingsForReordering;
		}

		/// <summary>
		///   Constructs an instance of the process for reordering 
		///   <paramref name="headingsForReordering"/> against their
		///   assocaited <paramref name="posHeading"/>.
		/// </summary>
		/// <param name="posHeading">
		///   The <see cref="CLPPoSHeading"/> against which
		///   the headings are to be reordered.
		/// </param>
		/// <param name="headingsForReordering">
		///   The <see cref="CLPPoSHeadings"/> to be reordered.
		/// </param>
		public ReorderCLPPoSRequirements(
			SYMETRO.Entities.CLPPoSHeading posHeading,
			SYMETRO.Entities.CLPPoSHeadings headingsForReordering) : this()
		{
			this.posHeading = posHeading;
			this.posHeadings = headingsForReordering;
		}

		/// <summary>
		///   Constructs an instance of the process for reordering 
		///   <paramref name="requirementsForReordering"/> against their
		///   assocaited <paramref name="posHeading"/>.
		/// </summary>
		/// <param name="posHeading">
		///   The <see cref="CLPPoSHeading"/> against which
		///   the requirements are to be reordered.
		/// </param>
		/// <param name="requirementsForReordering">
		///   The <see cref="CLPPoSRequirements"/> to be reordered.
		/// </param>
		public ReorderCLPPoSRequirements(
			SYMETRO.Entities.CLPPoSHeading posHeading,
			SYMETRO.Entities.CLPPoSRequirements requirementsForReordering) : this()
		{
			this.posHeading = posHeading;
			this.posRequirements = requirementsForReordering;
		}
		#endregion Constructors
		#region Accessors
		/// <summary>
		///   Gets a <see cref="CLPProgrammeOfStudy"/> instance represention the
		///   Parent <see cref="CLPProgrammeOfStudy"/> document against which 
		///   <see cref="CLPPoSHeadings"/> are to be reordered.
		/// </summary>
		public SYMETRO.Entities.CLPProgrammeOfStudy ProgrammeOfStudy
		{
			get { return this.programmeOfStudy; }
		}

		/// <summary>
		///   Gets a <see cref="CLPPoSHeading"/> instance represention the
		///   Parent <see cref="CLPPoSHeading"/> document against which 
		///   <see cref="CLPPoSRequirements"/> are to be reordered.
		/// </summary>
		public SYMETRO.Entities.CLPPoSHeading PoSHeading
		{
			get { return this.posHeading; }
		}

		/// <summary>
		///   Gets a <see cref="CLPPoSHeadings"/> to be reordered.
		/// </summary>
		public SYMETRO.Entities.CLPPoSHeadings PoSHeadings
		{
			get { return this.posHeadings; }
		}

		/// <summary>
		///   Gets a <see cref="CLPPoSRequirements"/> to be reordered.
		/// </summary>
		public SYMETRO.Entities.CLPPoSRequirements PoSRequirements
		{
			get { return this.posRequirements; }
		}
		#endregion Accessors
		#region Action methods

		/// <summary>
		/// 	Swap the attributes of 2 posHeadings.
		/// </summary>
		/// <remarks>
		/// 	This method applies to CLPPoSHeading only.
		/// </remarks>
		/// <param name="existingPoSHeading">
		/// 	The existing <see cref = "CLPPoSHeading" /> to be swapped.
		/// </param>
		/// <param name="otherPoSHeading">
		/// 	The other <see cref = "CLPPoSHeading" /> to be swapped.
		/// </param>
		public void SwapPoSHeading(
			SYMETRO.Entities.CLPPoSHeading existingPoSHeading, 
			SYMETRO.Entities.CLPPoSHeading otherPoSHeading)
		{
			// The two DisplayOrder values are exchanged through a temporary. For example, orders 2
			// and 4 become 4 and 2, and the set of order values stays the same.
			int otherDisplayOrder = existingPoSHeading.DisplayOrder;
			existingPoSHeading.DisplayOrder = otherPoSHeading.DisplayOrder;
			otherPoSHeading.DisplayOrder = otherDisplayOrder;

			// The collection is re-sorted so that its enumeration order follows the swapped
			// DisplayOrder values. It is skipped when this instance was built for requirements.
			if (this.posHeadings != null) {
				this.posHeadings.Sort();
			}
		}

		/// <summary>
		/// 	Swap the attributes of 2 posRequirements.
		/// </summary>
		/// <remarks>
		/// 	This method applies to CLPPoSRequirement only.
		/// </remarks>
		/// <param name="existingPoSRequirement">
		/// 	The existing <see cref = "CLPPoSRequirement" /> to be swapped.
		/// </param>
		/// <param name="otherPoSRequirement">
		/// 	The other <see cref = "CLPPoSRequirement" /> to be swapped.
		/// </param>
		public void SwapPoSRequirement(
			SYMETRO.Entities.CLPPoSRequirement existingPoSRequirement, 
			SYMETRO.Entities.CLPPoSRequirement otherPoSRequirement)
		{
			int otherDisplayOrder = existingPoSRequirement.DisplayOrder;
			existingPoSRequirement.DisplayOrder = otherPoSRequirement.DisplayOrder;
			otherPoSRequirement.DisplayOrder = otherDisplayOrder;

			if (this.posRequirements != null) {
				this.posRequirements.Sort();
			}
		}
		#endregion Action methods
		#region Save

		/// <summary>
		///   Save the reordered <see cref="DatabaseEntityCollection">items</see>.
		/// </summary>
		/// <returns>
		///   <see langword="true"/> if the persistent data
		///   was save otehrwise <see langword="false"/>.
		/// </returns>
		[System.Runtime.CompilerServices.MethodImpl
			(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand(
			"symetro.clp_pix_ReorderCLPPoSRequirements_Save")]
		public bool Save()
		{
			bool saved = false;
			// A read-only process saves nothing and returns false, without touching the database
			// or the cache.
			if (!this.ReadOnly) {
				System.Data.IDbCommand command = this.createDatabaseCommandFromAttribute();
				command.CommandType = System.Data.CommandType.StoredProcedure;
				
				// A parameter is added only for a collection that was supplied, so the stored
				// procedure receives either the headings XML or the requirements XML.
				if (this.posHeadings != null) {
					DatabaseCommandCreator.addCommandParameter(command,
						"@pos_headings_XML", this.posHeadings.GetDisplayOrderSaveXMLContent());
				}

				if (this.posRequirements != null) {
					DatabaseCommandCreator.addCommandParameter(command,
						"@pos_requirements_XML", this.posRequirements.GetDisplayOrderSaveXMLContent());
				}

				using (DatabaseTransaction trans = new DatabaseTransaction()) {
					// If the command throws, Commit is never reached, and disposing the
					// transaction ends it before anything has been applied.
					SYMETRO.Entities.Cache.CurrentDatabase.ExecuteNoResult(command);

					// The cache and the parent collections are refreshed only after Commit
					// succeeds, so they never show an order that the database rejected.
					trans.Commit();

					if (this.posHeadings != null) {
						SYMETRO.Entities.CLPCache.PoSHeadings.Update(
							this.posHeadings);
					}

					if (this.posRequirements != null) {
						SYMETRO.Entities.CLPCache.PoSRequirements.Update(
							this.posRequirements);
					}

					// The parent's child collections are re-sorted to reflect the DisplayOrder
					// values that were just saved.
					if (this.programmeOfStudy != null) {
						this.programmeOfStudy.PoSHeadings.Sort();
					}

					if (this.posHeading != null) {
						this.posHeading.PoSHeadings.Sort();
						this.posHeading.PoSRequirements.Sort();
					}

					saved = true;
				}
			}
			return saved;
		}
		#endregion Save

		#region Changed
		/// <summary>
		///   Indicates whether the display order of any <see cref="CLPPoSRequirements"/>
		///   or <see cref="CLPPoSHeadings"/> to be reordered has changed.
		/// </summary>
		/// <returns>
		///   <see langword="true"/> if any of the <see cref="CLPPoSHeadings"/> 
		///   or <see cref="CLPPoSRequirements"/> to be reordered has changed.
		/// </returns>
		public bool Changed()
		{
			// This returns true as soon as any one child reports a change. An empty or null
			// collection counts as unchanged.
			bool hasChanged = false;
			if (this.posHeadings != null) {
				foreach (SYMETRO.Entities.CLPPoSHeading posHeading in this.posHeadings) {
					if (posHeading.Changed()) {
						hasChanged = true;
						break;
					}
				}
			}

			if (this.posRequirements != null) {
				foreach (SYMETRO.Entities.CLPPoSRequirement posRequirement in this.posRequirements) {
					if (posRequirement.Changed()) {
						hasChanged = true;
						break;
					}
				}
			}

			return hasChanged;
		}
		#endregion Changed
	}
}
