using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Database exception processor for Inserting entities which duplicate the reference.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class DatabaseExceptionDuplicateReference : DatabaseException
	{
		/// <summary>
		/// Id to identify this exception with the database.
		/// </summary>
		public static int ExceptionID = -1482513689;

		/// <summary>
		/// Format string of the message.
		/// </summary>
		private const string MSG_DUPLICATE_REFERENCE = "A {0} with the reference '{1}' already exists (within the same parent {2}).";

		#region Fields which represent the error parameters

		/// <summary>
		/// Reference of the entity
		/// </summary>
		private readonly string reference;
		/// <summary>
		/// Name of the table.
		/// </summary>
		private readonly string tableName;
		/// <summary>
		/// Name of the parent table.
		/// </summary>
		private readonly string parentTableName;
		/// <summary>
		/// Name of the entity type.
		/// </summary>
		private readonly string entityName;
		/// <summary>
		/// Name of the parent entity type.
		/// </summary>
		private readonly string parentEntityName;

		#endregion

		/// <summary>
		/// Message property from Database Exceptions.
		/// </summary>
		public override string Message
		{
			get
			{
				// The parent entity name fills the third slot, naming the scope in which the
				// reference must be unique.
				return string.Format(MSG_DUPLICATE_REFERENCE, entityName, reference, parentEntityName);
			}
		}
		/// <summary>
		/// Reference error parameter from Database Exceptions.
		/// </summary>
		public string Reference
		{
			get { return reference; }
		}
		/// <summary>
		/// TableName error parameter from Database Exceptions.
		/// </summary>
		public string TableName
		{
			get { return tableName; }
		}
		/// <summary>
		/// ParentTableName error parameter from Database Exceptions.
		/// </summary>
		public string ParentTableName
		{
			get { return parentTableName; }
		}
		/// <summary>
		/// EntityName error parameter from Database Exceptions.
		/// </summary>
		public string EntityName
		{
			get { return entityName; }
		}
		/// <summary>
		/// ParentEntityName error parameter from Database Exceptions.
		/// </summary>
		public string ParentEntityName
		{
			get { return parentEntityName; }
		}

		/// <summary>
		/// Constructor for the Database Exception.
		/// </summary>
		/// <param name="errorParameters">Dictionary containing error parameter information</param>
		public DatabaseExceptionDuplicateReference(string[] errorParameters)
		{// Note: Do not allow any of these to be null - wherever possible, supply a replacement

			reference       = errorParameters.Length > 0 ? errorParameters[0] : CLPCache.UnknownText;
			// Parameter order is reference, table, parent table. Only the last one is passed
			// through the cleanup.
			tableName       = errorParameters.Length > 1 ? errorParameters[1] : CLPCache.UnknownText;
			parentTableName = errorParameters.Length > 2 ? CLPUtilities.ErrorParameterCleanup(errorParameters[2]) : CLPCache.UnknownText;
			entityName = CLPUtilities.EntityNameFromTableName(tableName);
			// The parent name is derived the same way, so an unknown parent table also reads as
			// the unknown text.
			parentEntityName = CLPUtilities.EntityNameFromTableName(parentTableName);

		}
	}
}
