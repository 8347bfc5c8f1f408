/*
 * Defines a delegate that hands a caught SYMETRO.Entities.DatabaseException to handlers returning
 * nothing.
 */
namespace SYMETRO.Processes
{
	public delegate void LearningObjectiveSaveExceptionDelegate(
		SYMETRO.Entities.DatabaseException caught);
}
