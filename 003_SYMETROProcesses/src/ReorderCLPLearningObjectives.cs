namespace SYMETRO.Processes
{
	/// <summary>
	///   A <see cref="AbstractProcess">process</see> used for Reordering
	///   the child <see cref="CLPLearningObjective">LearningObjectives</see>
	///   for a specific <see cref="CLPTeachingStrategy">TeachingStrategy</see> or <see cref="CLPStrategyHeading">StrategyHeading</see>.
	/// </summary>
	/// <remarks>
	///   As reordering the children of a strategy is atomic the process will
	///   allow the reordering of only a single set of child items at a time.
	/// </remarks>
	[ThirdPartyPublicationAttribute(ThirdPartyPublicationAttribute.enumType.Never)]
	public sealed class ReorderCLPLearningObjectives : AbstractProcess
	{
		/// <summary>
		/// Only the parent and the collection supplied through one constructor are set, and the
		/// others stay null. Every step below checks for null, so that a single set of children is
		/// reordered per instance.
		/// </summary>
		private SYMETRO.Entities.CLPTeachingStrategy teachingStrategy;
		private SYMETRO.Entities.CLPStrategyHeading strategyHeading;
		private SYMETRO.Entities.CLPStrategyHeadings strategyHeadings;
		private SYMETRO.Entities.CLPLearningObjectives learningObjectives;
		#region Constructors

		private ReorderCLPLearningObjectives()
		{
			// Every public constructor chains here, so the shared cache is populated before any
			// collection is reordered or the cache is updated in Save.
			CLPCache.Populate();
		}

		/// <summary>
		///   Constructs an instance of the process for reordering 
		///   <paramref name="headingsForReordering"/> against their
		///   assocaited <paramref name="teachingStrategy"/>.
		/// </summary>
		/// <param name="teachingStrategy">
		///   The <see cref="CLPTeachingStrategy"/> against which
		///   the headings are to be reordered.
		/// </param>
		/// <param name="headingsForReordering">
		///   The <see cref="CLPStrategyHeadings"/> to be reordered.
		/// </param>
		public ReorderCLPLearningObjectives(
			SYMETRO.Entities.CLPTeachingStrategy teachingStrategy,
			SYMETRO.Entities.CLPStrategyHeadings headingsForReordering) : this()
		{
			this.teachingStrategy = teachingStrategy;
			this.strategyHeadings = headingsForReordering;
		}

		/// <summary>
		///   Constructs an instance of the process for reordering 
		///   <paramref name="headingsForReordering"/> against their
		///   assocaited <paramref name="strategyHeading"/>.
		/// </summary>
		/// <param name="strategyHeading">
		///   The <see cref="CLPStrategyHeading"/> against which
		///   the headings are to be reordered.
		/// </param>
		/// <param name="headingsForReordering">
		///   The <see cref="CLPStrategyHeadings"/> to be reordered.
		/// </param>
		public ReorderCLPLearningObjectives(
			SYMETRO.Entities.CLPStrategyHeading strategyHeading,
			SYMETRO.Entities.CLPStrategyHeadings headingsForReordering) : this()
		{
			this.strategyHeading = strategyHeading;
			this.strategyHeadings = headingsForReordering;
		}

		/// <summary>
		///   Constructs an instance of the process for reordering 
		///   <paramref name="objectivesForReordering"/> against their
		///   assocaited <paramref name="strategyHeading"/>.
		/// </summary>
		/// <param name="strategyHeading">
		///   The <see cref="CLPStrategyHeading"/> against which
		///   the objectives are to be reordered.
		/// </param>
		/// <param name="objectivesForReordering">
		///   The <see cref="CLPLearningObjectives"/> to be reordered.
		/// </param>
		public ReorderCLPLearningObjectives(
			SYMETRO.Entities.CLPStrategyHeading strategyHeading,
			SYMETRO.Entities.CLPLearningObjectives objectivesForReordering) : this()
		{
			this.strategyHeading = strategyHeading;
			this.learningObjectives = objectivesForReordering;
		}
		#endregion Constructors
		#region Accessors
		/// <summary>
		///   Gets a <see cref="CLPTeachingStrategy"/> instance represention the
		///   Parent <see cref="CLPTeachingStrategy"/> document against which 
		///   <see cref="CLPStrategyHeadings"/> are to be reordered.
		/// </summary>
		public SYMETRO.Entities.CLPTeachingStrategy TeachingStrategy
		{
			get { return this.teachingStrategy; }
		}

		/// <summary>
		///   Gets a <see cref="CLPStrategyHeading"/> instance represention the
		///   Parent <see cref="CLPStrategyHeading"/> document against which 
		///   <see cref="CLPLearningObjectives"/> are to be reordered.
		/// </summary>
		public SYMETRO.Entities.CLPStrategyHeading StrategyHeading
		{
			get { return this.strategyHeading; }
		}

		/// <summary>
		///   Gets a <see cref="CLPStrategyHeadings"/> to be reordered.
		/// </summary>
		public SYMETRO.Entities.CLPStrategyHeadings StrategyHeadings
		{
			get { return this.strategyHeadings; }
		}

		/// <summary>
		///   Gets a <see cref="CLPLearningObjectives"/> to be reordered.
		/// </summary>
		public SYMETRO.Entities.CLPLearningObjectives LearningObjectives
		{
			get { return this.learningObjectives; }
		}
		#endregion Accessors
		#region Action methods

		/// <summary>
		/// 	Swap the attributes of 2 strategyHeadings.
		/// </summary>
		/// <remarks>
		/// 	This method applies to CLPStrategyHeading only.
		/// </remarks>
		/// <param name="existingStrategyHeading">
		/// 	The existing <see cref = "CLPStrategyHeading" /> to be swapped.
		/// </param>
		/// <param name="otherStrategyHeading">
		/// 	The other <see cref = "CLPStrategyHeading" /> to be swapped.
		/// </param>
		public void SwapStrategyHeading(
			SYMETRO.Entities.CLPStrategyHeading existingStrategyHeading, 
			SYMETRO.Entities.CLPStrategyHeading otherStrategyHeading)
		{
			// The two DisplayOrder values are exchanged through a temporary. For example, orders 3
			// and 5 become 5 and 3, and the set of order values in the collection stays the same.
			int otherDisplayOrder = existingStrategyHeading.DisplayOrder;
			existingStrategyHeading.DisplayOrder = 
				otherStrategyHeading.DisplayOrder;
			otherStrategyHeading.DisplayOrder = otherDisplayOrder;

			// The collection is re-sorted so that its enumeration order follows the swapped
			// DisplayOrder values. It is skipped when this instance was built for learning
			// objectives.
			if (this.strategyHeadings != null) {
				this.strategyHeadings.Sort();
			}
		}

		/// <summary>
		/// 	Swap the attributes of 2 learning objectives.
		/// </summary>
		/// <remarks>
		/// 	This method applies to CLPLearningObjective only.
		/// </remarks>
		/// <param name="existingLearningObjective">
		/// 	The existing <see cref = "CLPLearningObjective" /> to be swapped.
		/// </param>
		/// <param name="otherLearningObjective">
		/// 	The other <see cref = "CLPLearningObjective" /> to be swapped.
		/// </param>
		public void SwapLearningObjective(
			SYMETRO.Entities.CLPLearningObjective existingLearningObjective, 
			SYMETRO.Entities.CLPLearningObjective otherLearningObjective)
		{
			int otherDisplayOrder = existingLearningObjective.DisplayOrder;
			existingLearningObjective.DisplayOrder =
				otherLearningObjective.DisplayOrder;
			otherLearningObjective.DisplayOrder = otherDisplayOrder;

			// The collection is null when this instance was built for headings. In that case only
			// the two objects are changed.
			if (this.learningObjectives != null) {
				this.learningObjectives.Sort();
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
			"symetro.clp_pix_ReorderCLPLearningObjectives_Save")]
		public bool Save()
		{
			bool saved = false;
			// A read-only process saves nothing and returns false, without touching the database
			// or the cache.
			if (!this.ReadOnly) {
				System.Data.IDbCommand command = this.createDatabaseCommandFromAttribute();
				command.CommandType = System.Data.CommandType.StoredProcedure;

				// A parameter is added only for a collection that was supplied, so the stored
				// procedure receives either the headings XML or the objectives XML.
				if (this.strategyHeadings != null) {
					DatabaseCommandCreator.addCommandParameter(command,
						"@strategy_headings_XML", this.strategyHeadings.GetDisplayOrderSaveXMLContent());
				}

				if (this.learningObjectives != null) {
					DatabaseCommandCreator.addCommandParameter(command,
						"@learning_objectives_XML", this.learningObjectives.GetDisplayOrderSaveXMLContent());
				}

				using (DatabaseTransaction trans = new DatabaseTransaction()) {
					// The command runs inside the transaction. If it throws, Commit is never
					// reached, and disposing the transaction ends it before anything has been
					// applied.
					SYMETRO.Entities.Cache.CurrentDatabase.ExecuteNoResult(command);

					// The cache and the parent collections are refreshed only after Commit
					// succeeds, so they never show an order that the database rejected.
					trans.Commit();

					if (this.strategyHeadings != null) {
						SYMETRO.Entities.CLPCache.StrategyHeadings.Update(
							this.strategyHeadings);
					}

					if (this.learningObjectives != null) {
						SYMETRO.Entities.CLPCache.LearningObjectives.Update(
							this.learningObjectives);
					}

					// The parent's own child collections are re-sorted so that they reflect the
					// new DisplayOrder values that were just saved.
					if (this.teachingStrategy != null) {
						this.teachingStrategy.StrategyHeadings.Sort();
					}

					if (this.strategyHeading != null) {
						this.strategyHeading.StrategyHeadings.Sort();
						this.strategyHeading.LearningObjectives.Sort();
					}

					// Save returns true only when the command, the commit and the cache refresh
					// all finished without an exception.
					saved = true;
				}
			}
			return saved;
		}
		#endregion Save

		#region Changed
		/// <summary>
		///   Indicates whether the display order of any <see cref="CLPLearningObjectives"/>
		///   or <see cref="CLPStrategyHeadings"/> to be reordered has changed.
		/// </summary>
		/// <returns>
		///   <see langword="true"/> if any of the <see cref="CLPStrategyHeadings"/> 
		///   or <see cref="CLPLearningObjectives"/> to be reordered has changed.
		/// </returns>
		public bool Changed()
		{
			// This returns true as soon as any one child reports a change. An empty or null
			// collection counts as unchanged.
			bool hasChanged = false;
			if (this.strategyHeadings != null) {
				foreach (SYMETRO.Entities.CLPStrategyHeading strategyHeading in this.strategyHeadings) {
					if (strategyHeading.Changed()) {
						hasChanged = true;
						break;
					}
				}
			}

			if (this.learningObjectives != null) {
				foreach (SYMETRO.Entities.CLPLearningObjective learningObjective in this.learningObjectives) {
					if (learningObjective.Changed()) {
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
