/*
 * Loads, creates, saves and reverts a single learning objective held in a private field and
 * exposed read-only. Load fills the field from the database or, for a negative ID, starts a new
 * objective under the given parent heading. Save writes it through a stored procedure and replaces
 * the field with the returned row, and Undo either reverts in memory or reloads. Until Load runs
 * the field is null, so Valid and Changed return false and Save does nothing.
 */
using System.Data;
using DatabaseCommandCreator;
using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Public)]
	public sealed class CLPLearningObjectiveDetail : AbstractProcess
	{
		private CLPLearningObjective learningObjective;
		

		static CLPLearningObjectiveDetail()
		{
			// Runs once for the type, adding the duplicate-code exception type to the registered
			// list.
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDuplicateCode));
		}

		public CLPLearningObjectiveDetail()
		{
			CLPCache.Populate(); // CLP Cache MUST be populated before population of any instances of classes within SharedProcesses.
		}

		public CLPLearningObjective LearningObjective
		{
			get
			{
				return learningObjective;
			}
		}

		[DatabaseCommand("symetro.clp_pix_CLPLearningObjectiveDetail_Load")]
		public bool Load(IIDEntity iidEntity)
		{
			bool retVal = false;

			// A positive ID is read from the database and needs exactly one row; zero, a null
			// entity or any other row count ends in the empty instance below.
			if (iidEntity != null && iidEntity.ID > 0)
			{
				IDbCommand databaseCommand = createDatabaseCommandFromAttribute();
				databaseCommand.CommandType = CommandType.StoredProcedure;		

				addCommandParameter(databaseCommand, "@learning_objective_id", iidEntity.ID);

				DataTable dataTable = Cache.CurrentDatabase.RetrieveDataTable(databaseCommand);

				if (dataTable.Rows.Count == 1)
				{
					learningObjective = new CLPLearningObjective(dataTable.Rows[0]);
					learningObjective.ClearChangeFlags();
					retVal = true;
				}
			}
			else if (iidEntity != null && iidEntity.ID < 0)
			{
				// A negative ID marks an unsaved objective, and the cast throws if the entity
				// isn't a CLPLearningObjective; only its parent heading is carried over, with
				// Active set and KeyObjective cleared.
				CLPLearningObjective _learningObjective = (CLPLearningObjective)iidEntity;
				learningObjective = new CLPLearningObjective();
				learningObjective.ParentHeading = _learningObjective.ParentHeading;
				learningObjective.Active = true;
				learningObjective.KeyObjective = false;
				learningObjective.ClearChangeFlags();
				retVal = true;
			}

			if (!retVal)
			{
				learningObjective = new CLPLearningObjective(); // Load failed - construct an empty instance.
			}

			return retVal;
		}

		[DatabaseCommand("symetro.clp_pix_CLPLearningObjectiveDetail_Save")]
		public bool Save()
		{
			bool retVal = false;

			// A read-only process or an invalid objective returns false without touching the
			// database.
			if (!ReadOnly && Valid())
			{
				IDbCommand databaseCommand = createDatabaseCommandFromAttribute();
				databaseCommand.CommandType = CommandType.StoredProcedure;

				addCommandParameter(databaseCommand, "@learning_objective_id", learningObjective.LearningObjectiveIDAttribute);
				addCommandParameter(databaseCommand, "@parent_heading_id", learningObjective.ParentHeadingAttribute);
				addCommandParameter(databaseCommand, "@code", learningObjective.CodeAttribute);
				addCommandParameter(databaseCommand, "@label", learningObjective.LabelAttribute);
				addCommandParameter(databaseCommand, "@key_objective", learningObjective.KeyObjectiveAttribute);

				try
				{
					using (DatabaseTransaction transaction = new DatabaseTransaction())
					{
						DataTable dataTable = Cache.CurrentDatabase.RetrieveDataTable(databaseCommand);
						transaction.Commit();

						// The saved row replaces the field, so references taken earlier through
						// LearningObjective still point at the old object.
						learningObjective = new CLPLearningObjective(dataTable.Rows[0]);

						ClearChangeFlags();

						CLPCache.LearningObjectives.Update(learningObjective);

						retVal = true;
					}
				}
				catch (DatabaseExceptionDuplicateCode caught)
				{
					// A duplicate code becomes a validation error on the current objective instead
					// of an exception, and false is returned.
					learningObjective.ValidationErrors.Add(new ValidationError(caught.Message, string.Empty, null));
				}
			}

			return retVal;
		}

		public bool Undo()
		{
			bool retVal = false;

			if (learningObjective != null)
			{
				// An objective whose ID attribute is null is reverted in memory; otherwise Load
				// reads it again by ID and replaces the field.
				if (learningObjective.LearningObjectiveIDAttribute.IsNull)
				{
					learningObjective.UndoChanges();
					retVal = true;
				}
				else
				{
					retVal = Load(learningObjective);
				}
			}

			return retVal;
		}

		public bool Valid()
		{
			return learningObjective != null && learningObjective.Valid();
		}
	
		public bool Changed()
		{
			return learningObjective != null && learningObjective.Changed();
		}
	
		public void ClearChangeFlags()
		{
			if (learningObjective != null)
			{
				learningObjective.ClearChangeFlags();
			}
		}
	}
}
