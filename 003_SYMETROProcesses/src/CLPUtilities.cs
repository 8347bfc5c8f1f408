using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// This class contains utility properties and methods which are useful in dealing with Curriculum
	/// Planning types.
	/// In line with other parts of the application, all methods in this class are designed to throw any
	/// encountered exceptions up the call stack.
	/// </summary>
	internal class CLPUtilities
	{
		/// <summary>
		/// The maximum length of a name / file path etc.
		/// </summary>
		private const int NAME_MAX_LENGTH = 100;

		/// <summary>
		/// The string to use when concatenating strings which are larger than their target max length.
		/// </summary>
		private const string ELIPSIS = "...";

		/// <summary>
		/// Constructor is private as there are only static members.
		/// </summary>
		private CLPUtilities()
		{
		}

		/// <summary>
		/// Ensure we only escape chars which are certain not to be required by the planner.
		/// This abides by the standard rules on Path. It does not use possible valid Unicode chars (like '“').
		/// Unicode chars have been hard replaced by SQL, since SQL doesn't like them, but Windows does.
		/// </summary>
		public static string MakeValidFileRoot(string name)
		{
			StringBuilder sb = new StringBuilder(name);

			//Ensure the result is not too big -> put elipsis at end so this stuff makes sense.
			if (sb.Length > NAME_MAX_LENGTH)
			{
				// Keeps the total at the maximum. For example, a 150-character name becomes 97
				// characters plus "...", which is 100.
				sb.Length = NAME_MAX_LENGTH - ELIPSIS.Length;
				sb.Append(ELIPSIS);
			}

			//Remove illegal chars according to http://msdn2.microsoft.com/en-us/library/system.io.file.exists.aspx

			sb.Replace(Path.VolumeSeparatorChar, '!');
			sb.Replace(Path.DirectorySeparatorChar, '!');
			sb.Replace(Path.AltDirectorySeparatorChar, '!');

			// Replacing with '!' rather than removing keeps the length and the positions of the
			// remaining characters unchanged.
			foreach (char c in Path.GetInvalidPathChars())
			{
				sb.Replace(c, '!');
			}

			// Curly quotes are replaced as well, even though Windows would accept them in paths.
			foreach (char c in UNICODE_INVALID_PATH_CHARS)
			{
				sb.Replace(c, '!');
			}

			sb.Replace(WILDCARD_ANY_CHAR, '!');
			sb.Replace(WILDCARD_ONE_CHAR, '!');
			// This runs after truncation, so it never changes the length.
			sb.Replace(" ", "_");
			
			return sb.ToString();
		}

		/// <summary>
		/// Use just in case params are null - not for user use
		/// </summary>
		public static string ConcatAndTruncate(string prefix, string value, string suffix, int maxLength)
		{
			// Null parts are treated as empty, so any of the three may be null.
			if (prefix == null) prefix = string.Empty;
			if (value == null) value = string.Empty;
			if (suffix == null) suffix = string.Empty;

			// Nothing is cut when everything fits. Otherwise only the value is cut, and the prefix
			// and suffix are kept whole.
			if ((prefix.Length + value.Length + suffix.Length) <= maxLength)
			{
				return (prefix + value + suffix);
			}
			else
			{
				// Example: prefix "A:", suffix ".x", max 10 and value "abcdefgh" give 10 - 2 - 2 -
				// 3 = 3 characters, so "A:abc....x".
				return (prefix + value.Substring(0, maxLength - prefix.Length - suffix.Length - ELIPSIS.Length) + ELIPSIS + suffix);
			}
		}

		/// <summary>
		/// Gets an entity name from a table name.
		/// </summary>
		public static string EntityNameFromTableName(string tableName)
		{
			// Matching is exact and case-sensitive. An unlisted table name gives the unknown text
			// rather than null.
			switch (tableName)
			{
				case "symetro.clp_programme_of_study": return CLPProgrammeOfStudy.ENTITY_NAME;
				case "symetro.clp_pos_heading": return CLPPoSHeading.ENTITY_NAME;
				case "symetro.clp_pos_requirement": return CLPPoSRequirement.ENTITY_NAME;
				case "symetro.clp_teaching_strategy": return CLPTeachingStrategy.ENTITY_NAME;
				case "symetro.clp_strategy_heading": return CLPStrategyHeading.ENTITY_NAME;
				case "symetro.clp_learning_objective": return CLPLearningObjective.ENTITY_NAME;
				// Both subject code tables map to the same entity name.
				case "symetro.curr_subject_code":
				case "symetro.clp_subject_code": return CLPSubject.ENTITY_NAME;
				case "symetro.clp_planning_cohort": return CLPPlanningCohort.ENTITY_NAME;
				case "symetro.clp_learning_style": return CLPLearningStyle.ENTITY_NAME;
				case "symetro.clp_study_topic": return CLPStudyTopic.ENTITY_NAME;
				case "symetro.clp_lesson_plan": return CLPLessonPlan.ENTITY_NAME;
				case "symetro.clp_lesson_content_template": return CLPLessonContentTemplate.ENTITY_NAME;
				case "symetro.clp_lesson_evaluation_template": return CLPLessonEvaluationTemplate.ENTITY_NAME;
				case "symetro.clp_lesson_observation_template": return CLPLessonObservationTemplate.ENTITY_NAME;
				case "symetro.clp_school_plan":return CLPSchoolPlan.ENTITY_NAME;
				default: return CLPCache.UnknownText;
			}
		}

		/// <summary>
		/// Only the first portion of an error parameter is relevant.  The rest is complete exception information.
		/// </summary>
		public static string ErrorParameterCleanup(string errorParameter)
		{
			// Keeps only the text before the first ">" followed by CRLF. Input with no separator
			// is returned unchanged. A null argument throws.
			int separatorPosition = errorParameter.IndexOf(">\r\n");
			if (separatorPosition != -1)
			{
				return errorParameter.Substring(0, separatorPosition);
			}
			else
			{
				return errorParameter;
			}
		}

		//UNICODE

		private static readonly char[] UNICODE_INVALID_PATH_CHARS = new char[] { '‘', '’', '“', '”' };

		//WILDCARDS
		
		public const char WILDCARD_ANY_CHAR = '*';
		public const char WILDCARD_ONE_CHAR = '?';
		public const char SUBSTITUTION_CHAR = '!';

		/// <summary>
		/// Contains methods to manipulate XML documents.
		/// </summary>
		internal class XML
		{
			/// <summary>
			/// Message for a file type exception.
			/// </summary>
			public const string MSG_EXCEPT_FILE_TYPE_FAILURE = "File type failure.";

			/// <summary>
			///  Message for an invalid file schema exception.
			/// </summary>
			public const string MSG_EXCEPT_SCHEMA_VALIDATION_FAILURE = "Schema validation failure.";

			/// <summary>
			/// The file extension for XML.
			/// </summary>
			public const string EXTENSION = "xml";

			/// <summary>
			/// The schema for CLP Requirements.
			/// </summary>
			private const string SCHEMA_POSREQUIREMENTS = @"CLPPoSRequirements.xsd";
			
			/// <summary>
			/// The schema for CLPLearning Objectives.
			/// </summary>
			private const string SCHEMA_LEARNINGOBJECTIVES = @"CLPLearningObjectives.xsd";
			
			/// <summary>
			/// The schema for CLP Study Topics.
			/// </summary>
			private const string SCHEMA_STUDYTOPICS = @"CLPStudyTopics.xsd";

			/// <summary>
			/// The cache of selected schemas required for an import of text.
			/// </summary>
			private static XmlSchemaSet schemaCollection;

			/// <summary>
			/// True if validation failed.
			/// </summary>
			private static bool validatingFailed;

			/// <summary>
			/// Sets up the schema cache.
			/// </summary>
			static XML()
			{
				// Schema files are looked up in the program's folder (its application base), not in
				// the working directory: under Mono the process's main module is the runtime itself.
				string path = AppDomain.CurrentDomain.BaseDirectory;

				schemaCollection = new XmlSchemaSet();
				// The schemas are loaded once for the whole process. A missing file makes this
				// type fail to initialise.
				schemaCollection.Add(null, Path.Combine(path, SCHEMA_STUDYTOPICS));
				schemaCollection.Add(null, Path.Combine(path, SCHEMA_POSREQUIREMENTS));
				schemaCollection.Add(null, Path.Combine(path, SCHEMA_LEARNINGOBJECTIVES));
			}
			
			/// <summary>
			/// Hiding default constructor because class contains only static function.
			/// </summary>
			private XML()
			{
			}

			/// <summary>
			/// Test that the source document corresponds to its schema.
			/// </summary>
			/// <param name="document">The document to test.</param>
			/// <returns></returns>
			public static bool ValidateXMLDocument(XmlDocument document)
			{
				// This static flag is shared by all callers, so concurrent validations can see
				// each other's result.
				validatingFailed = false;

				//Ensure the right encoding is used
				//XmlDocument does NOT maintain the encoding because it is at heart a DOM, so convert it to 
				//  an XmlReader (MemoryStream) to get around this.
				MemoryStream stream = new MemoryStream();
				// Saving to a stream lets the reader parse the XML with the encoding named in its
				// declaration.
				document.Save(stream);
				stream.Position = 0;
				
				//Prepare the Encoding
				Encoding sourceEncoding = null;
				XmlDeclaration declaration = document.FirstChild as XmlDeclaration;
				if (declaration != null)
				{
					string encodingString = declaration.Encoding;
					// An absent or empty declared encoding falls back to the system default code
					// page.
					if (encodingString != string.Empty)
					{
						sourceEncoding = Encoding.GetEncoding(encodingString);
					}
				}
				if (sourceEncoding == null)
				{
					sourceEncoding = Encoding.Default;
				}

				//Set up the XML parser context
				XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None, sourceEncoding);
				
				//Validate File Type
				// Reader settings with a schema set: Mono's XmlValidatingReader never finds the
				// schemas of an XmlSchemaCollection. Warnings are reported, as that reader did.
				XmlReaderSettings reader = new XmlReaderSettings();
				// External resources are not resolved, so only the cached schemas are used.
				reader.XmlResolver = null;

				reader.Schemas.Add(schemaCollection);
				reader.ValidationType = ValidationType.Schema;
				reader.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
				reader.ValidationEventHandler += new ValidationEventHandler(validatingReader_ValidationEventHandler);
				XmlReader validating = XmlReader.Create(stream, reader, context);
				while (validating.Read());
				return (!validatingFailed);
			}

			/// <summary>
			/// Catches validating errors for the application.
			/// </summary>
			/// <param name="sender">Not used.</param>
			/// <param name="args">Args from the validating reader.</param>
			private static void validatingReader_ValidationEventHandler(object sender, ValidationEventArgs args)
			{
				// A warning or an error counts as a failure.
				validatingFailed = true;
			}
		}
	}
}
