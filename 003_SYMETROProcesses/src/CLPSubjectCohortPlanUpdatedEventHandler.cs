namespace SYMETRO.Processes
{
	/// <summary>
	///   A delegate for notifying of an update to CLP subject cohort plan.
	/// </summary>
	public delegate void CLPSubjectCohortPlanUpdatedEventHandler(object sender, System.EventArgs args);
}
