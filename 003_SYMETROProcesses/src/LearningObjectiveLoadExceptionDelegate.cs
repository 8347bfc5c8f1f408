namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling exceptions arising from loading a learning guidance document.
	/// </summary>
	public delegate void LearningObjectiveLoadExceptionDelegate(System.SystemException caught);
}
