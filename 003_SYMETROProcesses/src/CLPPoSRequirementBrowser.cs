using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace SYMETRO.Processes 
{
	/// <summary>
	/// Programme of study tree browser.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Published)]
	public sealed class CLPPoSRequirementBrowser : AbstractProcess 
	{
		#region Fields

		/// <summary>
		/// Export file date format.
		/// </summary>
		private const string DATE_FORMAT = "yyyyMMdd";

		/// <summary>
		/// Cached subjects.
		/// </summary>
		public SYMETRO.Entities.CLPSubjectSummarys  Subjects = null;

		/// <summary>
		/// Cached Any subject.
		/// </summary>
		public SYMETRO.Entities.CLPSubjectSummary SubjectAny = null;

		/// <summary>
		/// Cached key stages.
		/// </summary>
		public SYMETRO.Entities.CLPKeyStages KeyStages = null;

		/// <summary>
		/// Cached any key stage.
		/// </summary>
		public SYMETRO.Entities.CLPKeyStage KeyStageAny = null;
		
		/// <summary>
		/// Programme of study requirement delete exception delegate.
		/// </summary>
		public PoSRequirementDeleteExceptionDelegate PoSRequirementDeleteException = null;

		/// <summary>
		/// Programme of study requirement export exception delegate.
		/// </summary>
		public PoSRequirementExportExceptionDelegate PoSRequirementExportException = null;

		#endregion
		#region Event handling methods

		/// <summary>
		/// Call PoSRequirementDeleteException delegate.
		/// </summary>
		/// <param name="caught">Exception caught.</param>
		private void onPoSRequirementDeleteException(DatabaseExceptionDeleteInUse caught)
		{
			// The delegate is optional. With no subscriber, a delete-in-use failure is silently
			// swallowed.
			if(PoSRequirementDeleteException != null)
			{
				PoSRequirementDeleteException(caught);
			}
		}

		/// <summary>
		/// Call PoSRequirementExportException delegate.
		/// </summary>
		/// <param name="caught">Exception caught.</param>
		private void onPoSRequirementExportException(SystemException caught)
		{
			// The delegate is optional. With no subscriber, an export failure is silently
			// swallowed.
			if(PoSRequirementExportException != null)
			{
				PoSRequirementExportException(caught);
			}
		}
		
		#endregion
		#region Authorisation

		/// <summary>
		/// Whether the user can modify the programme of study details or the programme of study,
		/// programme of study heading or programme of study requirement datasets.
		/// </summary>
		private bool canModify
		{
			get
			{
				// The names come from typeof, so they follow any class rename and match the
				// process names the Cache authorises.
				string  programmeOfStudyOwnerModifyProcessName = typeof(CLPProgrammeOfStudyDetail).Name,
					programmeOfStudyHeadingOwnerModifyProcessName = typeof(CLPPoSHeadingDetail).Name,
					programmeOfStudyRequirementOwnerModifyProcessName = typeof(CLPPoSRequirementDetail).Name;

				// Modifying needs write access to all three detail processes: programme of study,
				// heading and requirement. Losing any one of them blocks create and delete for
				// every level.
				return	(	SYMETRO.Entities.Cache.ProcessAvailable(programmeOfStudyOwnerModifyProcessName) &&
							!SYMETRO.Entities.Cache.ProcessReadOnly(programmeOfStudyOwnerModifyProcessName)
						)
					&&	(	SYMETRO.Entities.Cache.ProcessAvailable(programmeOfStudyHeadingOwnerModifyProcessName) &&
							!SYMETRO.Entities.Cache.ProcessReadOnly(programmeOfStudyHeadingOwnerModifyProcessName)
						)
					&&	(	SYMETRO.Entities.Cache.ProcessAvailable(programmeOfStudyRequirementOwnerModifyProcessName) &&
							!SYMETRO.Entities.Cache.ProcessReadOnly(programmeOfStudyRequirementOwnerModifyProcessName)
						);
			}
		}

		/// <summary>
		/// Whether the user can create programmes of study and the associated headings and requirements
		/// (can modify).
		/// </summary>
		public bool CanCreate
		{
			get
			{
				return canModify;
			}
		}

		/// <summary>
		/// Whether the user can delete programmes of study and the associated headings and requirements
		/// (can modify).
		/// </summary>
		public bool CanDelete
		{
			get
			{
				return canModify;
			}
		}

		/// <summary>
		/// Whether the user can reorder the requirements for a programme of study.
		/// Depends on write access to the ReorderCLPPoSRequirements process.
		/// </summary>
		public bool CanReorder
		{
			get
			{
				string ownerProcessName = typeof(ReorderCLPPoSRequirements).Name;
				return SYMETRO.Entities.Cache.ProcessAvailable(ownerProcessName) && !SYMETRO.Entities.Cache.ProcessReadOnly(ownerProcessName);
			}
		}

		/// <summary>
		/// Whether the user can export the requirements for a programme of study.
		/// Depends on access to the detail processes.
		/// </summary>
		public bool CanExport
		{
			get
			{
				string	programmeOfStudyDetailProcessName = typeof(CLPProgrammeOfStudyDetail).Name,
					programmeOfStudyHeadingDetailProcessName = typeof(CLPPoSHeadingDetail).Name,
					programmeOfStudyRequirementDetailProcessName = typeof(CLPPoSRequirementDetail).Name;

			    // Export needs all three detail processes to be available but not writable, so
			    // read-only users can still export.
			    return	SYMETRO.Entities.Cache.ProcessAvailable(programmeOfStudyDetailProcessName)
					&&	SYMETRO.Entities.Cache.ProcessAvailable(programmeOfStudyHeadingDetailProcessName)
					&&	SYMETRO.Entities.Cache.ProcessAvailable(programmeOfStudyRequirementDetailProcessName);
			}
		}

		#endregion
		#region Constructor

		/// <summary>
		/// Static constructor for registering database exceptions.
		/// </summary>
		static CLPPoSRequirementBrowser()
		{
			// Registered so that deleting an item that is still referenced comes back as
			// DatabaseExceptionDeleteInUse.
			SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof (DatabaseExceptionDeleteInUse));
		}

		/// <summary>
		/// Initialise cache.
		/// </summary>
		public CLPPoSRequirementBrowser() 
		{
			CLPCache.Populate();
			// The lookups are copied after the cache is populated. Filling them first would bind
			// null lookups.
			fillLookups();
		}
    
		/// <summary>
		/// Fill lookup properties from cache.
		/// </summary>
		private void fillLookups()
		{
			// Populate public lookup properties for UI databinding
			Subjects = SYMETRO.Entities.CLPCache.Subjects;
			KeyStages = SYMETRO.Entities.CLPCache.KeyStages;
			SubjectAny = SYMETRO.Entities.CLPCache.SubjectAny;
			KeyStageAny = SYMETRO.Entities.CLPCache.KeyStageAny;
		}

		/// <summary>
		/// Build default file name.
		/// </summary>
		/// <param name="programmeOfStudy">Programme of study.</param>
		public string DefaultFileName(SYMETRO.Entities.CLPProgrammeOfStudy programmeOfStudy)
		{
			// The root comes from the label and today's date. For example, the label "Maths KS3"
			// on 5 March 2012 could give something like "Maths_KS3_20120305.xml", depending on
			// MakeValidFileRoot.
			string fileName = CLPUtilities.MakeValidFileRoot(programmeOfStudy.Label) + "_"
				+ System.DateTime.Today.ToString(DATE_FORMAT) + "." + "xml";

			// A null or empty stored directory leaves a bare file name. The directory is
			// remembered after each successful export.
			if (SYMETRO.Entities.CLPCache.DefaultPoSRequirementExportDirectory != null && SYMETRO.Entities.CLPCache.DefaultPoSRequirementExportDirectory != "")
			{
				fileName = Path.Combine(SYMETRO.Entities.CLPCache.DefaultPoSRequirementExportDirectory, fileName);
			}

			return fileName;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Browse programme of study requirements. 
		/// Wildcard (%) any key stage or any subject are converted to a regex wildcard (.*)
		/// Filtered using Reg Ex. Filter string is converted to regular expression and matches within cache property by creating new temporary list.
		/// The constructor should fill the lookups using the cache (called by base class when inheriting a controller).
		/// </summary>
		/// <returns>Collection of programmes of studs.</returns>
		public SYMETRO.Entities.CLPProgrammeOfStudys Browse(string label, SYMETRO.Entities.CLPSubjectSummary subject, SYMETRO.Entities.CLPKeyStage keyStage)
		{
			// An empty label matches every programme of study. A null subject or key stage means
			// any.
			if (label == null || label == "")
			{
				label = SYMETRO.Entities.Cache.WildcardAny;
			}
			if (subject == null)
			{
				subject = SubjectAny;
			}
			if (keyStage == null)
			{
				keyStage = KeyStageAny;
			}

			// Both the application and the database wildcard forms are turned into regex
			// wildcards, and the pattern is anchored at both ends. For example, "Sci%" becomes
			// "^Sci.*$". Other regex characters in the label are escaped, so they match themselves.
			string	filter = "^" + 
				System.Text.RegularExpressions.Regex.Escape(label).Replace(System.Text.RegularExpressions.Regex.Escape(SYMETRO.Entities.Cache.WildcardAny), ".*").Replace(System.Text.RegularExpressions.Regex.Escape(SYMETRO.Entities.Cache.WildcardSingle), ".").Replace(System.Text.RegularExpressions.Regex.Escape(SYMETRO.Entities.Cache.CurrentDatabase.WildcardAny), ".*").Replace(System.Text.RegularExpressions.Regex.Escape(SYMETRO.Entities.Cache.CurrentDatabase.WildcardSingle), ".")
				+ "$";
    
			SYMETRO.Entities.CLPProgrammeOfStudys programmeOfStudyList = new SYMETRO.Entities.CLPProgrammeOfStudys();
			foreach (SYMETRO.Entities.CLPProgrammeOfStudy programmeOfStudy in SYMETRO.Entities.CLPCache.ProgrammeOfStudys)
			{
				if (System.Text.RegularExpressions.Regex.IsMatch(programmeOfStudy.Label, filter, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
				{
					// SubjectAny and KeyStageAny are matched by reference, so only the cached
					// "any" instances skip the filter. Codes are compared without regard to case.
					if (subject == SubjectAny || String.Compare(programmeOfStudy.Subject.Code, subject.Code, true) == 0)
					{
						if (keyStage == KeyStageAny || String.Compare(programmeOfStudy.KeyStage.Code, keyStage.Code, true) == 0)
						{
							programmeOfStudyList.Add(programmeOfStudy);
						}
					}
				}
			}
			return programmeOfStudyList;
		}
    
		#endregion
		#region Methods
		/// <summary>
		/// Delete a programme of study, programme of study heading or programme of study requirement.
		/// </summary>
		/// <param name="iidEntity">Programme of study, programme of study heading or programme of study requirement entity to be deleted.</param>
		/// <returns>Whether the item was deleted.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[DatabaseCommandCreator.DatabaseCommand ("symetro.clp_pix_CLPPoSRequirementBrowser_Delete_PoS", ID="PoS")]
		[DatabaseCommandCreator.DatabaseCommand ("symetro.clp_pix_CLPPoSRequirementBrowser_Delete_PH",  ID="PH")]
		[DatabaseCommandCreator.DatabaseCommand ("symetro.clp_pix_CLPPoSRequirementBrowser_Delete_PR",  ID="PR")]
		public bool Delete (SYMETRO.Entities.IIDEntity iidEntity)
		{
			bool success = false;
			// Unknown entity types get no command and return false, as does a null entity.
			if (!ReadOnly && CanDelete && iidEntity != null)
			{
				System.Data.IDbCommand dbCommand = null;

				if (iidEntity is SYMETRO.Entities.CLPProgrammeOfStudy)
				{
					// The "PoS", "PH" and "PR" ids select the matching DatabaseCommand attribute
					// on this method.
					dbCommand = createDatabaseCommandFromAttribute ("PoS");
					dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
					DatabaseCommandCreator.addCommandParameter(dbCommand, "@programme_of_study_id", iidEntity.ID);
				}
				else if (iidEntity is SYMETRO.Entities.CLPPoSHeading)
				{
					dbCommand = createDatabaseCommandFromAttribute ("PH");
					dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
					DatabaseCommandCreator.addCommandParameter(dbCommand, "@pos_heading_id", iidEntity.ID);
				}
				else if (iidEntity is SYMETRO.Entities.CLPPoSRequirement)
				{
					dbCommand = createDatabaseCommandFromAttribute ("PR");
					dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
					DatabaseCommandCreator.addCommandParameter (dbCommand, "@pos_requirement_id", iidEntity.ID);
				}
		    
				if (dbCommand != null)
				{
					try
					{
						using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
						{
							SYMETRO.Entities.Cache.CurrentDatabase.ExecuteNoResult (dbCommand);
							databaseTransaction.Commit();
                            
							// The cache entry is removed only after the commit, so a failed delete
							// leaves the cache unchanged.
							if (iidEntity is SYMETRO.Entities.CLPProgrammeOfStudy)
							{
								SYMETRO.Entities.CLPCache.ProgrammeOfStudys.Remove ((SYMETRO.Entities.CLPProgrammeOfStudy)iidEntity);
							}
							else if (iidEntity is SYMETRO.Entities.CLPPoSHeading)
							{
								SYMETRO.Entities.CLPCache.PoSHeadings.Remove ((SYMETRO.Entities.CLPPoSHeading)iidEntity);
							}
							else if (iidEntity is SYMETRO.Entities.CLPPoSRequirement)
							{
								SYMETRO.Entities.CLPCache.PoSRequirements.Remove ((SYMETRO.Entities.CLPPoSRequirement)iidEntity);
							}
							success = true;
						}
					}
					catch (DatabaseExceptionDeleteInUse e)
					{
						// An item still in use is reported through the delegate, and Delete
						// returns false instead of throwing.
						onPoSRequirementDeleteException (e);
					}
				}
			}
			return success;
		}

		/// <summary>
		/// Export programme of study requirements.
		/// </summary>
		/// <param name="programmeOfStudy">Programme of study to export.</param>
		/// <param name="fileName">File to write.</param>
		public void Export(SYMETRO.Entities.CLPProgrammeOfStudy programmeOfStudy, string fileName)
		{
			if (CanExport)
			{
				try
				{
					XmlDocument xmlDocument = SYMETRO.Entities.CLPXmlSchema.CreateNewPoSRDocument();
					programmeOfStudy.BuildPoSRequirementsExportXML(xmlDocument);
					// The document is checked against the schema before writing, so an invalid
					// export never creates or overwrites the file.
					if (!CLPUtilities.XML.ValidateXMLDocument(xmlDocument))
					{
						throw new XmlException("Schema validation failure.");
					}

					xmlDocument.Save(fileName);

					// The directory is remembered only after a successful save, and
					// DefaultFileName uses it next time.
					CLPCache.SetDefaultPoSRequirementExportDirectory(Path.GetDirectoryName(fileName));

				}
				catch(SystemException e)
				{
					onPoSRequirementExportException(e);
				}
			}
		}
		#endregion
	}
}
