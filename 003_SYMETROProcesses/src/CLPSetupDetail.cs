/*
 * Loads the single CLP setup record and its three lesson template collections through a stored
 * procedure, lets a caller edit them in memory, and writes them back inside one
 * DatabaseTransaction. Construction populates CLPCache and then runs load, so Setup is filled as
 * soon as the object exists. Template edits are tracked by Status: the Create methods mark items
 * New, Update moves Unchanged items to Dirty, and Delete either removes New items or marks the
 * others Archive. Save sends the setup fields plus each template collection as XML, then replaces
 * Setup with the returned data and copies it into SYMETRO.Entities.CLPCache.
 */
using System.Runtime.CompilerServices;

using System.Data;

namespace SYMETRO.Processes
{
    #region Description
    /// <summary>
    /// Process class for CLP Setup Detail
    /// </summary>
    #endregion Description
    #region ThirdPartyAttribute

    [ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Permitted)]
    #endregion ThirdPartyAttribute

    public sealed class CLPSetupDetail : AbstractProcess
    {
        #region Fields

        /// <summary>
        /// Working copy that callers edit through Setup; load, Undo and a successful Save each
        /// replace it with a new instance, so a reference taken from Setup earlier still points at
        /// the old object afterwards.
        /// </summary>
        private SYMETRO.Entities.CLPSetup setup;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// A static constructor runs once per type before first use, so the exception type is added
        /// to RegisteredDatabaseExceptions a single time no matter how many instances are created.
        /// </summary>
        static CLPSetupDetail()
        {
            SYMETRO.Entities.DatabaseException.RegisteredDatabaseExceptions.Add(typeof(DatabaseExceptionDeleteInUse));
        }

        public CLPSetupDetail()
        {
            // The cache is populated before load runs; Save later writes the saved setup and
            // templates back into SYMETRO.Entities.CLPCache.
            CLPCache.Populate();

            load();
        }

        #endregion Constructor

        #region Properties

        public SYMETRO.Entities.CLPSetup Setup
        {
			get
			{
				return setup;
			}
		}

        #endregion Properties


        #region Methods

        /// <summary>
        /// Builds setup from the data set returned by the load procedure, which takes no
        /// parameters; success is never set to false, so this method and Undo return true whenever
        /// no exception is thrown.
        /// </summary>
        [DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPSetupDetail_Load")]
        [MethodImpl( MethodImplOptions.NoInlining )]
        private bool load()
        {
            bool success = true;

            // Retrieve data from database.
            IDbCommand sqlCommand = base.createDatabaseCommandFromAttribute();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            DataSet dataSet = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataSet(sqlCommand);

			// Create a setup object.
			setup = new SYMETRO.Entities.CLPSetup(dataSet);

			return success;
        }

        /// <summary>
        /// Returns false without touching the database when the process is read-only or Valid
        /// fails; ReadOnly is checked first, and Valid also covers a null setup.
        /// </summary>
        [DatabaseCommandCreator.DatabaseCommand("symetro.clp_pix_CLPSetupDetail_Save")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save()
        {
            bool goodSave = false;

            // Make sure process allows updates.
            if (!base.ReadOnly && Valid())
            {
                // Create database command.
                IDbCommand sqlCommand = base.createDatabaseCommandFromAttribute();
                sqlCommand.CommandType = CommandType.StoredProcedure;

                // Set up the command object.
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@class_display_mode_id", setup.ClassDisplayModeAttribute);
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@use_alert", setup.UseAlertAttribute);
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@use_notepad", setup.UseNotepadAttribute);
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@use_eval_obs", setup.UseEvalObsAttribute);
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@alert_text", setup.AlertTextAttribute);
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@allow_all_edit_lesson_plans", setup.AllowAllEditLessonPlansAttribute);		

                // Lesson templates
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@content_templates_XML", ((SYMETRO.Entities.CLPRichTextTemplates)setup.LessonContentTemplates).GetTemplateSaveXMLContent());
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@evaluation_templates_XML", ((SYMETRO.Entities.CLPRichTextTemplates)setup.LessonEvaluationTemplates).GetTemplateSaveXMLContent());
                DatabaseCommandCreator.addCommandParameter(sqlCommand, "@observation_templates_XML", ((SYMETRO.Entities.CLPRichTextTemplates)setup.LessonObservationTemplates).GetTemplateSaveXMLContent());

                // Execute command, handling db exceptions.
                try
                {
					using (DatabaseTransaction databaseTransaction = new DatabaseTransaction())
				    {
						// Commit runs only if RetrieveDataSet returns; an exception here skips the
						// commit and every step after it.
						DataSet results = SYMETRO.Entities.Cache.CurrentDatabase.RetrieveDataSet(sqlCommand);
						databaseTransaction.Commit();
						// Setup is rebuilt from the data set the save procedure returns rather
						// than kept from the edited object.
						setup = new SYMETRO.Entities.CLPSetup(results);
                        // The shared cache setup and its three template collections are updated
                        // via Assign from the freshly built setup; goodSave becomes true only
                        // after every one of these calls succeeds.
                        SYMETRO.Entities.CLPCache.Setup.Assign(setup);

                        ((SYMETRO.Entities.CLPRichTextTemplates)SYMETRO.Entities.CLPCache.LessonContentTemplates).Assign((SYMETRO.Entities.CLPRichTextTemplates)setup.LessonContentTemplates);
                        ((SYMETRO.Entities.CLPRichTextTemplates)SYMETRO.Entities.CLPCache.LessonEvaluationTemplates).Assign((SYMETRO.Entities.CLPRichTextTemplates)setup.LessonEvaluationTemplates);
                        ((SYMETRO.Entities.CLPRichTextTemplates)SYMETRO.Entities.CLPCache.LessonObservationTemplates).Assign((SYMETRO.Entities.CLPRichTextTemplates)setup.LessonObservationTemplates);

                        goodSave = true;
                    }
                }
                catch (DatabaseExceptionDeleteInUse exception)
                {
				    // If the underlying database specifies that the element is in use then
					// return the error to the view by adding it to the validation errors of the
					// object.
					setup.ValidationErrors.Add(new SYMETRO.Entities.ValidationError(exception.Message,
                        "", null));
                }
            }
            
			// Only DatabaseExceptionDeleteInUse is caught: its message is added to setup's
			// ValidationErrors and false is returned, while any other exception propagates. The
			// throw happens before setup is reassigned, so the error lands on the object the
			// caller edited.
			return goodSave;
        }

        /// <summary>
        /// Discards in-memory edits by reloading from the database; the caller gets a new setup
        /// instance, not a reverted one.
        /// </summary>
        public bool Undo()
        {
            return load();
        }

        /// <summary>
        /// Null-guarded so Save and callers get false instead of an exception when no setup has
        /// been built.
        /// </summary>
        public bool Valid()
        {
            return setup != null && setup.Valid();
        }

        public bool Changed()
        {
            return setup != null && setup.Changed();
        }

        public void ClearChangeFlags()
        {
            if (setup != null)
            {
                setup.ClearChangeFlags();
            }
        }

        /// <summary>
        /// Returns a detached template that is not part of setup until AddLessonContentTemplate is
        /// called. The defaults are set before change flags are cleared, and Status New is assigned
        /// last; DeleteLessonContentTemplate relies on New to decide between removing and
        /// archiving.
        /// </summary>
        public SYMETRO.Entities.CLPLessonContentTemplate CreateNewLessonContentTemplate()
        {
            SYMETRO.Entities.CLPLessonContentTemplate lessonContentTemplate = new SYMETRO.Entities.CLPLessonContentTemplate();

            lessonContentTemplate.Active = true;
            lessonContentTemplate.System = false;
            lessonContentTemplate.ClearChangeFlags();
            lessonContentTemplate.Status = SYMETRO.Entities.CLPStatusEnum.New;

            return lessonContentTemplate;
        }

        public void AddLessonContentTemplate(SYMETRO.Entities.CLPLessonContentTemplate lessonContentTemplate)
        {
            setup.LessonContentTemplates.Add(lessonContentTemplate);
        }

        /// <summary>
        /// Copies the new values onto the existing item, which stays in its collection. Only
        /// Unchanged moves to Dirty: an item that is New stays New, and an Archive item keeps
        /// Archive.
        /// </summary>
        public void UpdateLessonContentTemplate(SYMETRO.Entities.CLPLessonContentTemplate existingLessonContentTemplate,
            SYMETRO.Entities.CLPLessonContentTemplate newLessonContentTemplate)
        {
            existingLessonContentTemplate.Assign(newLessonContentTemplate);

            if (existingLessonContentTemplate.Status == SYMETRO.Entities.CLPStatusEnum.Unchanged)
            {
                existingLessonContentTemplate.Status = SYMETRO.Entities.CLPStatusEnum.Dirty;
            }
        }

        /// <summary>
        /// An item still marked New is removed from the collection outright; any other status is
        /// changed to Archive and the item stays in the collection that Save serialises.
        /// </summary>
        public void DeleteLessonContentTemplate(SYMETRO.Entities.CLPLessonContentTemplate lessonContentTemplate)
        {
            if (lessonContentTemplate.Status == SYMETRO.Entities.CLPStatusEnum.New)
            {
                this.Setup.LessonContentTemplates.Remove(lessonContentTemplate);
            }
            else
            {
                lessonContentTemplate.Status = SYMETRO.Entities.CLPStatusEnum.Archive;
            }
        }

        /// <summary>
        /// Same create, add, update and delete pattern as the lesson content template methods,
        /// applied to evaluation templates.
        /// </summary>
        public SYMETRO.Entities.CLPLessonEvaluationTemplate CreateNewLessonEvaluationTemplate()
        {
            SYMETRO.Entities.CLPLessonEvaluationTemplate lessonEvaluationTemplate = new SYMETRO.Entities.CLPLessonEvaluationTemplate();

            lessonEvaluationTemplate.Active = true;
            lessonEvaluationTemplate.System = false;
            lessonEvaluationTemplate.ClearChangeFlags();
            lessonEvaluationTemplate.Status = SYMETRO.Entities.CLPStatusEnum.New;

            return lessonEvaluationTemplate;
        }

        public void AddLessonEvaluationTemplate(SYMETRO.Entities.CLPLessonEvaluationTemplate lessonEvaluationTemplate)
        {
            setup.LessonEvaluationTemplates.Add(lessonEvaluationTemplate);
        }

        public void UpdateLessonEvaluationTemplate(SYMETRO.Entities.CLPLessonEvaluationTemplate existingLessonEvaluationTemplate,
            SYMETRO.Entities.CLPLessonEvaluationTemplate newLessonEvaluationTemplate)
        {
            existingLessonEvaluationTemplate.Assign(newLessonEvaluationTemplate);

            if (existingLessonEvaluationTemplate.Status == SYMETRO.Entities.CLPStatusEnum.Unchanged)
            {
                existingLessonEvaluationTemplate.Status = SYMETRO.Entities.CLPStatusEnum.Dirty;
            }
        }

        public void DeleteLessonEvaluationTemplate(SYMETRO.Entities.CLPLessonEvaluationTemplate lessonEvaluationTemplate)
        {
            if (lessonEvaluationTemplate.Status == SYMETRO.Entities.CLPStatusEnum.New)
            {
                this.Setup.LessonEvaluationTemplates.Remove(lessonEvaluationTemplate);
            }
            else
            {
                lessonEvaluationTemplate.Status = SYMETRO.Entities.CLPStatusEnum.Archive;
            }
        }

        /// <summary>
        /// Same pattern again for observation templates, ending up in LessonObservationTemplates.
        /// </summary>
        public SYMETRO.Entities.CLPLessonObservationTemplate CreateNewLessonObservationTemplate()
        {
            SYMETRO.Entities.CLPLessonObservationTemplate lessonObservationTemplate = new SYMETRO.Entities.CLPLessonObservationTemplate();

            lessonObservationTemplate.Active = true;
            lessonObservationTemplate.System = false;
            lessonObservationTemplate.ClearChangeFlags();
            lessonObservationTemplate.Status = SYMETRO.Entities.CLPStatusEnum.New;

            return lessonObservationTemplate;
        }

        public void AddLessonObservationTemplate(SYMETRO.Entities.CLPLessonObservationTemplate lessonObservationTemplate)
        {
            setup.LessonObservationTemplates.Add(lessonObservationTemplate);
        }

        public void UpdateLessonObservationTemplate(SYMETRO.Entities.CLPLessonObservationTemplate existingLessonObservationTemplate,
            SYMETRO.Entities.CLPLessonObservationTemplate newLessonObservationTemplate)
        {
            existingLessonObservationTemplate.Assign(newLessonObservationTemplate);

            if (existingLessonObservationTemplate.Status == SYMETRO.Entities.CLPStatusEnum.Unchanged)
            {
                existingLessonObservationTemplate.Status = SYMETRO.Entities.CLPStatusEnum.Dirty;
            }
        }

        public void DeleteLessonObservationTemplate(SYMETRO.Entities.CLPLessonObservationTemplate lessonObservationTemplate)
        {
            if (lessonObservationTemplate.Status == SYMETRO.Entities.CLPStatusEnum.New)
            {
                this.Setup.LessonObservationTemplates.Remove(lessonObservationTemplate);
            }
            else
            {
                lessonObservationTemplate.Status = SYMETRO.Entities.CLPStatusEnum.Archive;
            }
        }

        #endregion Methods
    }
}
