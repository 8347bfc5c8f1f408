/*
 * Defines a delegate that hands one DatabaseExceptionDeleteInUse to handlers returning nothing.
 */
namespace SYMETRO.Processes
{
	public delegate void PlanningCohortDeleteExceptionDelegate(
		DatabaseExceptionDeleteInUse exception);
}
