namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling errors in exporting.
	/// </summary>
	public delegate void LearningObjectiveExportExceptionDelegate(
		System.SystemException caught);
}
