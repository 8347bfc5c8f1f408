using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Database exception processor for saving an entity whose code must be unique but is not.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class DatabaseExceptionUniqueCodeViolated : DatabaseException
	{
		/// <summary>
		/// Id to identify this exception with the database.
		/// </summary>
		public static readonly int ExceptionID = -1620481378;

		/// <summary>
		/// Format string of the message.
		/// </summary>
		private const string MSG_UNIQUE_CODE_VIOLATED = "The code '{1}' is already used by another {0}.";

		#region Fields which represent the error parameters

		/// <summary>
		/// Code of the entity
		/// </summary>
		private readonly string code;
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
				// CLPSubjectDetail.Save shows this message as a validation error.
				return string.Format(MSG_UNIQUE_CODE_VIOLATED, entityName, code);
			}
		}
		/// <summary>
		/// Code error parameter from Database Exceptions.
		/// </summary>
		public string Code
		{
			get { return code; }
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
		public DatabaseExceptionUniqueCodeViolated(string[] errorParameters)
		{
			// Note: Do not allow any of these to be null - wherever possible, supply a replacement

			code = errorParameters.Length > 0 ? errorParameters[0] : CLPCache.UnknownText;
			// Parameter order is code, then table. The table is trimmed of trailing exception
			// detail.
			tableName = errorParameters.Length > 1 ? CLPUtilities.ErrorParameterCleanup(errorParameters[1]) : CLPCache.UnknownText;
			// An unlisted table gives the unknown text rather than null.
			entityName = CLPUtilities.EntityNameFromTableName(tableName);

		}
	}
}
