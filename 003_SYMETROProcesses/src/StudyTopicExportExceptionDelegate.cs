namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling errors in exporting.
	/// </summary>
	public delegate void StudyTopicExportExceptionDelegate(
		System.SystemException caught);
}
