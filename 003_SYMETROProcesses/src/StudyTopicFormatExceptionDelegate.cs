namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling formatting errors in versions.
	/// </summary>
	public delegate void StudyTopicFormatExceptionDelegate(
		System.SystemException caught);
}
