namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling formatting errors in versions.
	/// </summary>
	public delegate void LearningObjectiveFormatExceptionDelegate(
		System.SystemException caught);
}
