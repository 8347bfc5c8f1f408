namespace SYMETRO.Processes
{
	/// <summary>
	///   A delegate for reloading a CLP subject cohort plan.
	/// </summary>
	public delegate void CLPSubjectCohortPlanReloadEventHandler(object sender, System.EventArgs args);
}
