/*
 * Lets a caller search the cached teaching strategies by label pattern, subject and NC year,
 * delete a teaching strategy, strategy heading or learning objective, and export a teaching
 * strategy's learning objectives to a schema-validated XML file. The constructor fills CLPCache
 * and copies its lookup lists and "any" entries into public fields, and Browse uses those entries
 * in place of null filters. Delete and Export first check the Can properties, which ask Cache
 * about the related processes. They pass the failures they catch to the two public delegates
 * instead of throwing.
 */
using System;
using System.IO;
using SYMETRO.Entities;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml;

using DatabaseCommandCreator;


namespace SYMETRO.Processes
{
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Public)]
	public sealed class CLPLearningObjectiveBrowser : AbstractProcess
	{
		private const string DATE_FORMAT = "yyyyMMdd";

		public CLPSubjectSummarys Subjects;
		public CLPSubjectSummary SubjectAny;
		public CLPNCYears NCYears;
		public CLPNCYear NCYearAny;
		/// <summary>
		/// These callbacks are optional; when unset, a caught exception is dropped and the method
		/// just returns false or does nothing.
		/// </summary>
		public LearningObjectiveDeleteExceptionDelegate LearningObjectiveDeleteException;
		public LearningObjectiveExportExceptionDelegate LearningObjectiveExportException;
	

		private void onLearningObjectiveDeleteException(DatabaseExceptionDeleteInUse caught)
		{
			if (LearningObjectiveDeleteException != null)
			{
				LearningObjectiveDeleteException(caught);
			}
		}

		private void onLearningObjectiveExportException(System.SystemException caught)
		{
			if (LearningObjectiveExportException != null)
			{
				LearningObjectiveExportException(caught);
			}
		}

		/// <summary>
		/// Create and delete need all three detail processes to be available and writable, so one
		/// read-only process disables both.
		/// </summary>
		private bool canModify
		{
			get
			{
				string teachingStrategyDetail = typeof(CLPTeachingStrategyDetail).Name;
				string strategyHeadingDetail = typeof(CLPStrategyHeadingDetail).Name;
				string learningObjectiveDetail = typeof(CLPLearningObjectiveDetail).Name;

				return Cache.ProcessAvailable(teachingStrategyDetail) &&
					   !Cache.ProcessReadOnly(teachingStrategyDetail) &&
					   Cache.ProcessAvailable(strategyHeadingDetail) &&
					   !Cache.ProcessReadOnly(strategyHeadingDetail) &&
					   Cache.ProcessAvailable(learningObjectiveDetail) &&
					   !Cache.ProcessReadOnly(learningObjectiveDetail);
			}
		}

		public bool CanCreate
		{
			get
			{
				return canModify;
			}
		}
	
		public bool CanDelete
		{
			get
			{
				return canModify;
			}
		}

		public bool CanReorder
		{
			get
			{
				string reorderLearningObjectives = typeof(ReorderCLPLearningObjectives).Name;
				return Cache.ProcessAvailable(reorderLearningObjectives) &&
					   !Cache.ProcessReadOnly(reorderLearningObjectives);
			}
		}

		/// <summary>
		/// Unlike canModify, this accepts read-only detail processes and only needs all three to be
		/// available.
		/// </summary>
		public bool CanExport
		{
			get
			{
				string teachingStrategyDetail = typeof(CLPTeachingStrategyDetail).Name;
				string strategyHeadingDetail = typeof(CLPStrategyHeadingDetail).Name;
				string learningObjectiveDetail = typeof(CLPLearningObjectiveDetail).Name;

				return Cache.ProcessAvailable(teachingStrategyDetail) &&
					   Cache.ProcessAvailable(strategyHeadingDetail) &&
					   Cache.ProcessAvailable(learningObjectiveDetail);
			}
		}

		/// <summary>
		/// Runs once for the type, before any instance exists, adding the delete-in-use exception
		/// type to the registered list.
		/// </summary>
		static CLPLearningObjectiveBrowser()
		{
			DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteInUse));
		}

		public CLPLearningObjectiveBrowser()
		{
			CLPCache.Populate(); // CLP Cache MUST be populated before population of any instances of classes within SharedProcesses.
			fillLookups();
		}

		private void fillLookups()
		{
			Subjects = CLPCache.Subjects;
			NCYears = CLPCache.NCYears;
			SubjectAny = CLPCache.SubjectAny;
			NCYearAny = CLPCache.NCYearAny;
		}

		public string DefaultFileName(CLPTeachingStrategy teachingStrategy)
		{
			// The name is the label made file-safe, an underscore, today's date as eight digits
			// (year, month, day) and ".xml".
			string defaultFileName = CLPUtilities.MakeValidFileRoot(teachingStrategy.Label) + "_" +	DateTime.Today.ToString(DATE_FORMAT) + "." + "xml";

			// A null or empty remembered directory leaves a bare file name.
			if (CLPCache.DefaultLearningObjectiveExportDirectory != null && 
				CLPCache.DefaultLearningObjectiveExportDirectory != string.Empty)
			{
				defaultFileName = Path.Combine(CLPCache.DefaultLearningObjectiveExportDirectory, defaultFileName);
			}

			return defaultFileName;
		}

		public CLPTeachingStrategys Browse(string label, CLPSubjectSummary subject, CLPNCYear ncYear)
		{
			// Wildcard substitutes.

			if (label == null || label == string.Empty)
			{
				// An empty label becomes the any-wildcard, so the pattern built below is ^.*$ and
				// matches every label.
				label = Cache.WildcardAny;
			}

			if (subject == null)
			{
				subject = SubjectAny;
			}

			if (ncYear == null)
			{
				ncYear = NCYearAny;
			}

			// SYMETRO teaching strategys wildcard substitution to C# Regex wildcard syntax and
			// convert to case insensitive C# Regex expression that starts at the beginning and ends at the end.
			
			// Step 1 - do simple wildcard substitutes.
			// Step 2 - do DB specific wildcard substitutes.

			string description = "^" +
								 Regex.Escape(label)
								 .Replace(Regex.Escape(Cache.WildcardAny), ".*")
								 .Replace(Regex.Escape(Cache.WildcardSingle), ".")
								 .Replace(Regex.Escape(Cache.CurrentDatabase.WildcardAny), ".*")
								 .Replace(Regex.Escape(Cache.CurrentDatabase.WildcardSingle), ".") +
								 "$";

			CLPTeachingStrategys clpTeachingStrategys = new CLPTeachingStrategys();

			foreach (CLPTeachingStrategy clpTeachingStrategy in CLPCache.TeachingStrategys)
			{
				// The label was escaped before the escaped wildcard tokens were swapped for .* and
				// ., so other regex characters in it stay literal; the match ignores case and must
				// cover the whole label.
				if (Regex.IsMatch(clpTeachingStrategy.Label, description, RegexOptions.IgnoreCase))
				{
					// SubjectAny is recognised by reference, not by code, and any other subject
					// matches on a case-insensitive code comparison.
					if (subject == SubjectAny || string.Compare(clpTeachingStrategy.Subject.Code, subject.Code, true) == 0)
					{
						// NCYearAny is also matched by reference; otherwise the strategy passes
						// only if this year's code is among its NC years.
						if (ncYear == NCYearAny || clpTeachingStrategy.NCYears.ExistsCode(ncYear.Code))
						{
							clpTeachingStrategys.Add(clpTeachingStrategy);
						}
					}
				}
			}

			return clpTeachingStrategys;
		}

		/// <summary>
		/// Each attribute names a stored procedure under an ID, and Delete picks one by the
		/// entity's runtime type.
		/// </summary>
		[DatabaseCommand("symetro.clp_pix_CLPLearningObjectiveBrowser_Delete_SH", ID = "SH")]
		[DatabaseCommand("symetro.clp_pix_CLPLearningObjectiveBrowser_Delete_LO", ID = "LO")]
		[DatabaseCommand("symetro.clp_pix_CLPLearningObjectiveBrowser_Delete_TS", ID = "TS")]
		public bool Delete(IIDEntity iidEntity)
		{
			bool status = false;

			// Nothing runs and false is returned when the process is read-only, deletion isn't
			// permitted or no entity is given.
			if (!ReadOnly && CanDelete && iidEntity != null)
			{
				IDbCommand databaseCommand = null;

				if (iidEntity is CLPTeachingStrategy)
				{
					databaseCommand = createDatabaseCommandFromAttribute("TS");
					databaseCommand.CommandType = CommandType.StoredProcedure;

					addCommandParameter(databaseCommand, "@teaching_strategy_id", iidEntity.ID);
				}
				else if (iidEntity is CLPStrategyHeading)
				{
					databaseCommand = createDatabaseCommandFromAttribute("SH");
					databaseCommand.CommandType = CommandType.StoredProcedure;

					addCommandParameter(databaseCommand, "@strategy_heading_id", iidEntity.ID);
				}
				else if (iidEntity is CLPLearningObjective)
				{
					databaseCommand = createDatabaseCommandFromAttribute("LO");
					databaseCommand.CommandType = CommandType.StoredProcedure;

					addCommandParameter(databaseCommand, "@learning_objective_id", iidEntity.ID);
				}

				// An entity of any other type leaves the command null, so false is returned.
				if (databaseCommand != null)
				{
					try
					{
						using (DatabaseTransaction transaction = new DatabaseTransaction())
						{
							Cache.CurrentDatabase.ExecuteNoResult(databaseCommand);			
							transaction.Commit();

							// The cached copy is removed only after the commit, so CLPCache keeps
							// an entity whose delete failed.
							if (iidEntity is CLPTeachingStrategy)
							{
								CLPCache.TeachingStrategys.Remove((CLPTeachingStrategy)iidEntity);
							}
							else if (iidEntity is CLPStrategyHeading)
							{
								CLPCache.StrategyHeadings.Remove((CLPStrategyHeading)iidEntity);
							}
							else if (iidEntity is CLPLearningObjective)
							{
								CLPCache.LearningObjectives.Remove((CLPLearningObjective)iidEntity);
							}

							status = true;
						}
					}
					catch (DatabaseExceptionDeleteInUse caught)
					{
						// An in-use delete goes to the callback and status stays false; any other
						// exception reaches the caller.
						onLearningObjectiveDeleteException(caught);
					}
				}
			}

			return status;
		}

		public void Export(CLPTeachingStrategy teachingStrategy, string fileName)
		{
			// Without export permission the call does nothing.
			if (CanExport)
			{
				try
				{
					XmlDocument xmlDocument = CLPXmlSchema.CreateNewLODocument();

					teachingStrategy.BuildLearningObjectivesExportXML(xmlDocument);

					// A failed check is thrown as an XmlException so the catch below passes it to
					// the callback, and no file is written.
					if (!CLPUtilities.XML.ValidateXMLDocument(xmlDocument))
					{
						throw new XmlException("Schema validation failure.");
					}

					xmlDocument.Save(fileName);

					// The folder is remembered only after a successful save, and DefaultFileName
					// prefixes it on later calls.
					CLPCache.SetDefaultLearningObjectiveExportDirectory(Path.GetDirectoryName(fileName));
				}
				catch (System.SystemException caught)
				{
					// Any SystemException, such as from a null strategy or a bad path, goes to the
					// callback, not to the caller.
					onLearningObjectiveExportException(caught);
				}
			}
		}
	}
}
