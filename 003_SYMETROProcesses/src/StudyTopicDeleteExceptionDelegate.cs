namespace SYMETRO.Processes
{
	/// <summary>
	///   Defines a delegate for handling no matching database records based upon an update to the database.
	/// </summary>
	public delegate void StudyTopicDeleteExceptionDelegate(
		DatabaseExceptionDeleteInUse caught);
}
