namespace SYMETRO.Processes
{
	/// <summary>
	///   A delegate for reloading a CLP school plan.
	/// </summary>
	public delegate void CLPSchoolPlanReloadEventHandler(object sender, System.EventArgs args);
}
