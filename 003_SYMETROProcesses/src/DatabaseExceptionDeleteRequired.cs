using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Database exception processor for Deleting an entity which is required.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class DatabaseExceptionDeleteRequired : DatabaseException
	{
		/// <summary>
		/// Id to identify this exception with the database.
		/// </summary>
		public static int ExceptionID = -1574039317;

		/// <summary>
		/// Format string of the message.
		/// </summary>
		private const string MSG_DELETE_REQUIRED = "The {0} '{1}' cannot be deleted as it is '{2}'.";

		#region Fields which represent the error parameters

		/// <summary>
		/// Status of the entity
		/// </summary>
		private readonly string status;
		/// <summary>
		/// Text of the entity
		/// </summary>
		private readonly string text;
		/// <summary>
		/// Name of the table.
		/// </summary>
		private readonly string tableName;
		/// <summary>
		/// Name of the entity tyoe.
		/// </summary>
		private readonly string entityName;

		#endregion

		/// <summary>
		/// Message property from Database Exceptions.
		/// </summary>
		public override string Message
		{
			get
			{
				// The status appears last in the message, although it is the first error
				// parameter.
				return string.Format(MSG_DELETE_REQUIRED, entityName, text, status);
			}
		}
		/// <summary>
		/// Statuos error parameter from Database Exceptions.
		/// </summary>
		public string Status
		{
			get { return status; }
		}
		/// <summary>
		/// Text error parameter from Database Exceptions.
		/// </summary>
		public string Text
		{
			get { return text; }
		}
		/// <summary>
		/// TableName error parameter from Database Exceptions.
		/// </summary>
		public string TableName
		{
			get { return tableName; }
		}
		/// <summary>
		/// EntityName error parameter from Database Exceptions.
		/// </summary>
		public string EntityName
		{
			get { return entityName; }
		}

		/// <summary>
		/// Constructor for the Database Exception.
		/// </summary>
		/// <param name="errorParameters">Dictionary containing error parameter information</param>
		public DatabaseExceptionDeleteRequired(string[] errorParameters)
		{
			// Note: Do not allow any of these to be null - wherever possible, supply a replacement

			status = errorParameters.Length > 0 ? errorParameters[0] : CLPCache.UnknownText;
			// Parameter order is status, text, table. Any missing parameter becomes the unknown
			// text.
			text = errorParameters.Length > 1 ? errorParameters[1] : CLPCache.UnknownText;
			// Only the final parameter is trimmed, since exception detail is appended after it.
			tableName = errorParameters.Length > 2 ? CLPUtilities.ErrorParameterCleanup(errorParameters[2]) : CLPCache.UnknownText;
			// An unknown table gives the unknown text, so the entity name is never null.
			entityName = CLPUtilities.EntityNameFromTableName(tableName);

		}
	}
}
