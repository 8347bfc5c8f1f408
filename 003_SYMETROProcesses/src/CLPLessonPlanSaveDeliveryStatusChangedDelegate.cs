/*
 * Defines a delegate whose handlers return nothing and receive one message string.
 */
namespace SYMETRO.Processes
{
	public delegate void CLPLessonPlanSaveDeliveryStatusChangedDelegate(
		string message);
}
