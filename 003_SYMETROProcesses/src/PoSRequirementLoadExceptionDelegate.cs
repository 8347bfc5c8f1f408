namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling exceptions arising from loading a PoS.
	/// </summary>
	public delegate void PoSRequirementLoadExceptionDelegate(System.SystemException caught);
}
