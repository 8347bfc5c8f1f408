/*
 * Loads one applied study topic as it stands for one assigned class, lets callers add, edit,
 * remove and reorder its applied lesson plans in memory, and writes it all back in a single stored
 * procedure call. The constructor fills the shared CLP cache and then loads the working entity,
 * which every other method reads or changes. Lesson plan edits only set status and display order
 * on that entity, and nothing reaches the database until Save. Save uploads the gathered documents
 * first, then replaces the entity with one built from the data the procedure returns.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;

using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Assign and edit the applied study topic documents and lesson plans.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.PublicClass)]
	public sealed class AdaptCLPAppliedStudyTopic : AbstractProcess
	{
		// instance variables
		private readonly CLPAppliedStudyTopic appliedStudyTopic;
		private readonly CLPAssignedClass assignedClass;
		/// <summary>
		/// Not readonly because Save swaps in a fresh entity after each successful save.
		/// </summary>
		private CLPAppliedStudyTopicAssignedClass appliedStudyTopicAssignedClass;
		private readonly DateTime referenceDate;

		public CLPAppliedStudyTopic AppliedStudyTopic { get { return appliedStudyTopic; } }
		public CLPAssignedClass AssignedClass { get { return assignedClass; } }
		public CLPAppliedStudyTopicAssignedClass AppliedStudyTopicAssignedClass { get { return appliedStudyTopicAssignedClass; } }
		public DateTime ReferenceDate { get { return referenceDate; } }

		public bool CanEdit
		{
			get
			{
				// Editing needs both tests to pass: the process key must be available to the user
				// and must not be read-only for them.
				string processAvailable = "CLPAppliedStudyTopicAssignedClass-Edit";
				return Cache.ProcessAvailable(processAvailable) && !Cache.ProcessReadOnly(processAvailable);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="appliedStudyTopic">  Instance of CLPAppliedStudyTopic  </param>
		/// <param name="assignedClass">  Instance of CLPAssignedClass  </param>
		/// <param name="referenceDate">  Reference date  </param>
		public AdaptCLPAppliedStudyTopic(CLPAppliedStudyTopic appliedStudyTopic, CLPAssignedClass assignedClass, DateTime referenceDate)
		{
			// Fills the shared CLP cache before anything below reads it.
			CLPCache.Populate();

			this.appliedStudyTopic = appliedStudyTopic;
			this.assignedClass = assignedClass;
			this.referenceDate = referenceDate;

			// load reads an ID from both arguments, so neither may be null.
			load();
		}

		[MethodImpl(MethodImplOptions.NoInlining), DatabaseCommand("symetro.clp_pix_AdaptCLPAppliedStudyTopic_Load")]
		private bool load()
		{
			bool _loaded = true;

			IDbCommand command = createDatabaseCommandFromAttribute();
			command.CommandType = CommandType.StoredProcedure;

			addCommandParameter(command, "@applied_study_topic_id", appliedStudyTopic.AppliedStudyTopicID);
			addCommandParameter(command, "@assigned_class_id", assignedClass.AssignedClassID);

			// The whole returned data set is handed to the entity constructor, which builds the
			// entity from its tables.
			DataSet dataSet = Cache.CurrentDatabase.RetrieveDataSet(command);
			appliedStudyTopicAssignedClass = new CLPAppliedStudyTopicAssignedClass(dataSet);

			return _loaded;
		}

		public Documents CollectStudyTopicDocuments()
		{
			Documents documents = new Documents();
			// Topic-level documents come first, then each lesson plan's documents in the order
			// LessonPlans.Value yields them.
			documents.AddRange(appliedStudyTopicAssignedClass.Documents);
			foreach(CLPLessonPlan lessonPlan in appliedStudyTopicAssignedClass.LessonPlans.Value)
			{
				documents.AddRange(lessonPlan.Documents);
			}

			return documents;
		}

		/// <summary>
		/// Upload the documents to the DMS Store...
		/// </summary>
		/// <param name="documents">Documents to Upload...</param>
		/// <returns>True if OK</returns>
		private bool uploadDocuments(Documents documents)
		{
			return DocumentManagement.UploadDocuments(documents);
		}

		[MethodImpl(MethodImplOptions.NoInlining), DatabaseCommand("symetro.clp_pix_AdaptCLPAppliedStudyTopic_Save")]
		public bool Save()
		{
			bool saved = false;

			// When the process is read-only or the entity fails validation, nothing is uploaded or
			// saved and false is returned.
			if (!ReadOnly && Valid())
			{
				Documents studyTopicDocuments = CollectStudyTopicDocuments();

				// Documents are uploaded before the database call, so a failed upload adds one
				// validation error and no stored procedure runs.
				if (!uploadDocuments(studyTopicDocuments))
				{
					string message = Cache.UserInterfaceLabel("There was an error uploading documents!");
					appliedStudyTopicAssignedClass.ValidationErrors.Add(new ValidationError(message, string.Empty, null));
				}
				else
				{
					IDbCommand cmd = createDatabaseCommandFromAttribute();

					cmd.CommandType = CommandType.StoredProcedure;

					//add a save command for the key
					addCommandParameter(cmd, "@applied_study_topic_assigned_class_id", appliedStudyTopicAssignedClass.AppliedStudyTopicAssignedClassIDAttribute);

					//add a save command for all attributes
					addCommandParameter(cmd, "@login_name", Cache.CurrentUser.Login);
					addCommandParameter(cmd, "@notes", appliedStudyTopicAssignedClass.NotesAttribute);
					// This is the same list that was just uploaded.
					addCommandParameter(cmd, "@note_documents_XML", studyTopicDocuments.GetSaveXMLContent());

					//add a save command for the collections
					addCommandParameter(cmd, "@applied_lesson_plans_XML", appliedStudyTopicAssignedClass.AppliedLessonPlans.GetAppliedLessonPlansSaveXMLContent());
					// Lesson plans feed three parameters: the plans themselves, their learning
					// objectives and their learning styles, each as separate XML.
					addCommandParameter(cmd, "@lesson_plans_XML", appliedStudyTopicAssignedClass.LessonPlans.GetLessonPlansSaveXMLContent());
					addCommandParameter(cmd, "@lesson_plan_learning_objectives_XML", appliedStudyTopicAssignedClass.LessonPlans.GetLearningObjectivesSaveXMLContent());
					addCommandParameter(cmd, "@lesson_plan_learning_styles_XML", appliedStudyTopicAssignedClass.LessonPlans.GetLearningStylesSaveXMLContent());

					try
					{
						using (DatabaseTransaction t = new DatabaseTransaction())
						{
							// If this call throws, Commit is not reached and the exception leaves
							// the using block.
							DataSet dataSetChanges = Cache.CurrentDatabase.RetrieveDataSet(cmd);
							t.Commit();

							// The entity is rebuilt from the returned data and its change flags
							// cleared.
							appliedStudyTopicAssignedClass = new CLPAppliedStudyTopicAssignedClass(dataSetChanges);
							appliedStudyTopicAssignedClass.ClearChangeFlags();

							saved = true;
						}
					}
					catch(DatabaseExceptionDeleteInUse ex)
					{
						// Only this exception is caught; its message is added to the current
						// entity and false is returned, while any other exception reaches the
						// caller.
						appliedStudyTopicAssignedClass.ValidationErrors.Add(new ValidationError(ex.Message, string.Empty, null));
					}
				}
			}

			return saved;
		}


		public CLPAppliedLessonPlan AddAppliedLessonPlan(CLPLessonPlan lessonPlan)
		{
			// Read before the lookup below, so a revived plan and a new one take the same next
			// position. Example: when this is 1 the plan gets the teach-from-here status, and at 2
			// or more it gets not-taught.
			int nextDisplayOrder = appliedStudyTopicAssignedClass.AppliedLessonPlans.NextDisplayOrder;

			// default the lesson plan status...
			string statusCode = (nextDisplayOrder == 1) ? CLPDeliveryStatus.TEACH_FROM_HERE_CODE : CLPDeliveryStatus.NOT_TAUGHT_CODE;

			// A plan already held for this lesson plan ID is reused, not added twice; if it is not
			// Deleted it is returned untouched, keeping its order and status.
			CLPAppliedLessonPlan appliedLessonPlan = appliedStudyTopicAssignedClass.AppliedLessonPlans.ItemByLessonPlanID(lessonPlan.LessonPlanID);
			if(appliedLessonPlan != null)
			{
				// swap to existing...

				if(appliedLessonPlan.Status == CLPStatusEnum.Deleted)
				{
					// A Deleted plan is revived with the next order and a fresh default status,
					// then moved to the end so its place in the list matches that order.
					appliedLessonPlan.DisplayOrder = nextDisplayOrder;
					appliedLessonPlan.DeliveryStatus = SYMETRO.Entities.CLPCache.DeliveryStatuses.ItemByCode(statusCode) as CLPDeliveryStatus;

					// Changed ?
					appliedLessonPlan.Status = CLPStatusEnum.Unchanged; // is Unchanged because ReInsert is explict...

					// Put the reactivated lesson plan at the end of the list...
					appliedStudyTopicAssignedClass.AppliedLessonPlans.MoveToEnd(appliedLessonPlan);
				}
			}
			else
			{
				appliedLessonPlan = new CLPAppliedLessonPlan(appliedStudyTopicAssignedClass.AppliedStudyTopicAssignedClassID, lessonPlan);

				appliedLessonPlan.DisplayOrder = nextDisplayOrder;
				appliedLessonPlan.DeliveryStatus = SYMETRO.Entities.CLPCache.DeliveryStatuses.ItemByCode(statusCode) as CLPDeliveryStatus;
				appliedLessonPlan.EvaluationAttribute.IsNull = true;
				appliedLessonPlan.ObservationAttribute.IsNull = true;

				appliedLessonPlan.ClearChangeFlags();		// default new is not changed... (just in case!)
				// Status and load level are set after the change flags are cleared.
				appliedLessonPlan.Status = CLPStatusEnum.New;
				appliedLessonPlan.LoadLevel = CLPLessonPlanLoadLevel.Loaded;

				appliedStudyTopicAssignedClass.AppliedLessonPlans.Add(appliedLessonPlan);
			}

			return appliedLessonPlan;
		}

		public void UpdateAppliedLessonPlan(CLPAppliedLessonPlan existingAppliedLessonPlan, CLPAppliedLessonPlan newAppliedLessonPlan)
		{
			// Copies the edited values into the plan already held in the collection, so the
			// collection keeps the same object.
			existingAppliedLessonPlan.Assign(newAppliedLessonPlan);

			// Changed ?
			if(existingAppliedLessonPlan.Status == CLPStatusEnum.Persistent)
			{
				// A Persistent plan becomes Unchanged, the status these methods give a stored plan
				// once they alter it; New and Deleted plans keep their status.
				existingAppliedLessonPlan.Status = CLPStatusEnum.Unchanged;
			}
		}


		public void RemoveAppliedLessonPlan(CLPAppliedLessonPlan appliedLessonPlan)
		{
			// A plan never saved is dropped outright; a stored one stays in the collection, marked
			// Deleted.
			if(appliedLessonPlan.Status == CLPStatusEnum.New)
			{
				// Fully remove from collection
				appliedStudyTopicAssignedClass.AppliedLessonPlans.Remove(appliedLessonPlan);
			}
			else
			{
				appliedLessonPlan.Status = CLPStatusEnum.Deleted;
			}

			// Re-sequence the applied lesson plan positions of the remaining collection...
			foreach(CLPAppliedLessonPlan lessonPlan in appliedStudyTopicAssignedClass.AppliedLessonPlans)
			{
				// Example: with orders 1, 2, 3, 4 and plan 2 removed, plans 3 and 4 become 2 and
				// 3; Deleted plans, including one just marked, are skipped.
				if( (lessonPlan.Status != CLPStatusEnum.Deleted) &&
					(lessonPlan.DisplayOrder > appliedLessonPlan.DisplayOrder) )
				{
					lessonPlan.DisplayOrder = lessonPlan.DisplayOrder - 1;           // -1 persistent for remaining lesson plans...

					// As in UpdateAppliedLessonPlan, a stored plan whose order changed moves from
					// Persistent to Unchanged.
					if(lessonPlan.Status == CLPStatusEnum.Persistent)
					{
						lessonPlan.Status = CLPStatusEnum.Unchanged;
					}
				}
			}
		}


		public void SwapAppliedLessonPlans(CLPAppliedLessonPlan existingAppliedLessonPlan,
											CLPAppliedLessonPlan otherAppliedLessonPlan)
		{
			// -1 persistent via assign...
			int intDisplayOrder = existingAppliedLessonPlan.DisplayOrder;
			// Orders are exchanged before the contents are copied, so the temporary copy below
			// already holds the first plan's new order.
			existingAppliedLessonPlan.DisplayOrder = otherAppliedLessonPlan.DisplayOrder;
			otherAppliedLessonPlan.DisplayOrder = intDisplayOrder;

			// The copy keeps the first plan's values while the first plan is overwritten with the
			// second's.
			CLPAppliedLessonPlan tempAppliedLessonPlan = new CLPAppliedLessonPlan(existingAppliedLessonPlan);
			existingAppliedLessonPlan.Assign(otherAppliedLessonPlan);
			otherAppliedLessonPlan.Assign(tempAppliedLessonPlan);

			// Each plan's status is then handled as in UpdateAppliedLessonPlan.
			if(existingAppliedLessonPlan.Status == CLPStatusEnum.Persistent)
			{
				existingAppliedLessonPlan.Status = CLPStatusEnum.Unchanged;
			}

			if(otherAppliedLessonPlan.Status == CLPStatusEnum.Persistent)
			{
				otherAppliedLessonPlan.Status = CLPStatusEnum.Unchanged;
			}
		}

		public bool Valid()
		{
			// False when no entity is loaded; otherwise the entity's own check decides.
			return	(appliedStudyTopicAssignedClass != null && appliedStudyTopicAssignedClass.Valid());
		}

		public bool Changed()
		{
			return	(appliedStudyTopicAssignedClass != null && appliedStudyTopicAssignedClass.Changed());
		}
	}
}
