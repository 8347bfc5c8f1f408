using System.Runtime.CompilerServices;

using System.Data;

namespace SYMETRO.Processes
{
	#region Description

	/// <summary>
	/// Process class for CLP Strategy Heading Detail
	/// </summary>

	#endregion Description

	#region ThirdPartyAttribute

	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Permitted)]

	#endregion ThirdPartyAttribute

	public sealed class CLPStrategyHeadingDetail : AbstractProcess
	{
        #region Fields

        /// <summary>
        /// Null until Load is called, and never null afterwards, because Load falls back to an
        /// empty heading.
        /// </summary>
        private SYMETRO.Entities.CLPStrategyHeading strategyHeading;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Registers DatabaseExceptionDuplicateCode so the data layer can raise it and Save can
        /// catch it.
        /// </summary>
        static CLPStrategyHeadingDetail()
        {
            // Register exceptions.
            SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add( typeof( DatabaseExceptionDuplicateCode ) );
        }

        public CLPStrategyHeadingDetail()
        {
            CLPCache.Populate();
        }

        #endregion Constructor

        #region Properties

		public SYMETRO.Entities.CLPStrategyHeading StrategyHeading
		{
			get
			{
				return strategyHeading;
			}
		}

        #endregion Properties
		
		#region Methods

		/// <summary>
		/// ID above zero loads a stored heading. ID below zero is treated as a seed for a new
		/// heading. A null entity or ID of zero gives an empty heading and a result of false.
		/// </summary>
		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPStrategyHeadingDetail_Load")]
		[MethodImpl( MethodImplOptions.NoInlining )]
		public bool Load( SYMETRO.Entities.IIDEntity iidEntity )
        {
            bool success = false;

			// Check for existing entity.
            if (iidEntity != null && iidEntity.ID > 0)
            {
                // Create database command.
                IDbCommand sqlCommand = base.createDatabaseCommandFromAttribute();
                sqlCommand.CommandType = CommandType.StoredProcedure;

                // Set up command object.
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@strategy_heading_id", iidEntity.ID);

                // Retrieve data from database.
				DataTable dataTable = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataTable(sqlCommand);

                // Success only if there is one result.
				if (dataTable.Rows.Count == 1)
                {
					// Create a strategy heading object.
					strategyHeading = new SYMETRO.Entities.CLPStrategyHeading(dataTable.Rows[0]);
					strategyHeading.ClearChangeFlags();
					success = true;
                }

            }
            // Create new strategy heading.
            else if (iidEntity != null && iidEntity.ID < 0)
            {
                // With a negative ID the entity is cast to CLPStrategyHeading, so any other
                // IIDEntity type throws InvalidCastException.
                SYMETRO.Entities.CLPStrategyHeading newStrategyHeading = (SYMETRO.Entities.CLPStrategyHeading)iidEntity;
                strategyHeading = new SYMETRO.Entities.CLPStrategyHeading();
                strategyHeading.TeachingStrategy = newStrategyHeading.TeachingStrategy;
                strategyHeading.ParentHeading = newStrategyHeading.ParentHeading;
                //Code should not be inherited - we are inheriting the teaching strategy and parent
                strategyHeading.Active = true;
                // Flags are cleared so the seeded strategy, parent and Active value do not make
                // Changed() true.
                strategyHeading.ClearChangeFlags();

                success = true;
            }


            //If there is no strategyheading yet then create an empty one
            if (!success)
            {
                // Guarantees StrategyHeading is non-null after any Load, even a failed one.
                strategyHeading = new SYMETRO.Entities.CLPStrategyHeading();
            }

			return success;

		}


		[DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPStrategyHeadingDetail_Save")]
		[MethodImpl( MethodImplOptions.NoInlining )]
		public bool Save()
		{
            bool goodSave = false;

            // Make sure process allows updates.
            if (!base.ReadOnly)
            {
                // Check validity.
				if ( this.Valid() )
				{

                    // Create database command.
                    IDbCommand sqlCommand = base.createDatabaseCommandFromAttribute();
                    sqlCommand.CommandType = CommandType.StoredProcedure;

                    // Set up the command object.
					DatabaseCommandCreator.addCommandParameter(sqlCommand, "@strategy_heading_id", strategyHeading.StrategyHeadingIDAttribute);
					DatabaseCommandCreator.addCommandParameter(sqlCommand, "@teaching_strategy_id", strategyHeading.TeachingStrategyAttribute);
					DatabaseCommandCreator.addCommandParameter(sqlCommand, "@parent_heading_id", strategyHeading.ParentHeadingAttribute);
					DatabaseCommandCreator.addCommandParameter(sqlCommand, "@code", strategyHeading.CodeAttribute);
					DatabaseCommandCreator.addCommandParameter(sqlCommand, "@label", strategyHeading.LabelAttribute);

                    // Execute command, handling db exceptions.
					try
					{
						using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
						{
							DataTable results = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataTable(sqlCommand);
							databaseTransaction.Commit();
							// Assumes the procedure returns the saved row. An empty result throws
							// after the commit has already happened.
							strategyHeading = new SYMETRO.Entities.CLPStrategyHeading(results.Rows[0]);
							this.ClearChangeFlags();
                            // The cache receives the rebuilt heading, which carries the stored ID,
                            // rather than the edited instance.
                            SYMETRO.Entities.CLPCache.StrategyHeadings.Update(strategyHeading);
							goodSave = true;
						}
					}
					catch ( DatabaseExceptionDuplicateCode exception )
					{
                        // If the underlying database specifies that the element has a duplicated code then
						// return the error to the view by adding it to the validation errors of the
						// object.
						strategyHeading.ValidationErrors.Add( new SYMETRO.Entities.ValidationError( exception.Message,
                            "", null ) );
					}
				}
			}

			return goodSave;
		}

		public bool Undo()
		{
			bool undoSuccess = false;

			if ( strategyHeading != null )
			{
				// A null ID means the heading was never saved, so there is no row to reload and
				// the changes are reverted in memory.
				if ( strategyHeading.StrategyHeadingIDAttribute.IsNull )
				{
					strategyHeading.UndoChanges();
					undoSuccess = true;
				}
				else
				{
                    // Reloads by the heading's own ID. This replaces the instance, so earlier
                    // references go stale.
                    undoSuccess = this.Load(strategyHeading);
				}
			}

			return undoSuccess;
		}

		public bool Valid()
		{
			return strategyHeading != null && strategyHeading.Valid();
		}

		public bool Changed()
		{
			return strategyHeading != null && strategyHeading.Changed();
		}

		public void ClearChangeFlags()
		{
			if ( strategyHeading != null )
			{
				strategyHeading.ClearChangeFlags();
			}
		}

        #endregion Methods
    }
}
