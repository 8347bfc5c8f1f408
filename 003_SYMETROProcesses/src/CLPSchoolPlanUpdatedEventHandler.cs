namespace SYMETRO.Processes
{
	/// <summary>
	///   A delegate for notifying of an update to CLP school plan.
	/// </summary>
	public delegate void CLPSchoolPlanUpdatedEventHandler(object sender, System.EventArgs args);
}
