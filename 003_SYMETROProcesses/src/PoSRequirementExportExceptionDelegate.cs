namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling errors in exporting.
	/// </summary>
	public delegate void PoSRequirementExportExceptionDelegate(
		System.SystemException caught);
}
