namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling exceptions arising from loading a learning guidance document.
	/// </summary>
	public delegate void StudyTopicLoadExceptionDelegate(
		System.SystemException caught);
}
