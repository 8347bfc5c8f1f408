/*
 * Defines a delegate that hands a caught SYMETRO.Entities.DatabaseException to handlers returning
 * nothing.
 */
namespace SYMETRO.Processes
{
	public delegate void PoSRequirementSaveExceptionDelegate(
		SYMETRO.Entities.DatabaseException caught);
}
