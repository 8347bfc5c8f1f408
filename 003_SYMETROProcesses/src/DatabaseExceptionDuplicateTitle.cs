using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Database exception processor for Inserting entities which duplicate the title.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class DatabaseExceptionDuplicateTitle : DatabaseException
	{
		/// <summary>
		/// Id to identify this exception with the database.
		/// </summary>
		public static readonly int ExceptionID = 1469564172;

		/// <summary>
		/// Format string of the message.
		/// </summary>
		private const string MSG_DUPLICATE_TITLE = "A {0} with the title '{1}' already exists.";

		#region Fields which represent the error parameters

		/// <summary>
		/// Title of the entity
		/// </summary>
		private readonly string title;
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
				// Both values are filled by the constructor, so formatting never sees null.
				return string.Format(MSG_DUPLICATE_TITLE, entityName, title);
			}
		}
		/// <summary>
		/// Title error parameter from Database Exceptions.
		/// </summary>
		public string Title
		{
			get { return title; }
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
		public DatabaseExceptionDuplicateTitle(string[] errorParameters)
		{
			// Note: Do not allow any of these to be null - wherever possible, supply a replacement

			title = errorParameters.Length > 0 ? errorParameters[0] : CLPCache.UnknownText;
			// Parameter order is title, then table. The table is trimmed of trailing exception
			// detail.
			tableName = errorParameters.Length > 1 ? CLPUtilities.ErrorParameterCleanup(errorParameters[1]) : CLPCache.UnknownText;
			// An unlisted table gives the unknown text rather than null.
			entityName = CLPUtilities.EntityNameFromTableName(tableName);

		}
	}
}
