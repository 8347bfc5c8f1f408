using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Database exception processor for Deleting an entity which is in use.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class DatabaseExceptionDeleteInUse : DatabaseException
	{
		/// <summary>
		/// Id to identify this exception with the database.
		/// </summary>
		public static int ExceptionID = -1905931162;

		/// <summary>
		/// Format string of the message.
		/// </summary>
		private const string MSG_DELETE_IN_USE = "The {0} '{1}' cannot be deleted as it is in use.";

		#region Fields which represent the error parameters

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
				// Both values are filled by the constructor and are never null, so the message
				// always formats.
				return string.Format(MSG_DELETE_IN_USE, entityName, text);
			}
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
		public DatabaseExceptionDeleteInUse(string[] errorParameters)
		{
			// Note: Do not allow any of these to be null - wherever possible, supply a replacement

			text = errorParameters.Length > 0 ? errorParameters[0] : CLPCache.UnknownText;
			// Parameter order is text, then table. Only the table is trimmed of trailing exception
			// detail.
			tableName = errorParameters.Length > 1 ? CLPUtilities.ErrorParameterCleanup(errorParameters[1]) : CLPCache.UnknownText;
			// An unrecognised or missing table name becomes the unknown text through the lookup.
			entityName = CLPUtilities.EntityNameFromTableName(tableName);

		}
	}
}
