/*
 * Defines a delegate that hands one DatabaseExceptionDeleteSubjectLinkedToIntervention to handlers
 * returning nothing.
 */
namespace SYMETRO.Processes
{
	public delegate void SubjectDeleteLinkedInterventionExceptionDelegate(
		DatabaseExceptionDeleteSubjectLinkedToIntervention exception);
}
