/*
 * Searches lesson plan deliveries by employee, class, subject, planning cohort and effective date
 * through one stored procedure. The constructor fills CLPCache and sets up the lookup lists and
 * "any" entries. Browse swaps each null filter for its "any" entry, passes the values as
 * parameters and wraps the returned rows in a summary collection.
 */
using System;
using SYMETRO.Entities;
using System.Data;

using DatabaseCommandCreator;

namespace SYMETRO.Processes
{
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.Public)]
	public sealed class CLPLessonPlanBrowser : AbstractProcess
	{
		public CLPEmployeeSummary EmployeeAny;
		public CLPClassSummary ClassAny;
		public CLPSubjectSummarys Subjects;
		public CLPSubjectSummary SubjectAny;
		public CLPPlanningCohortSummarys PlanningCohorts;
		public CLPPlanningCohortSummary PlanningCohortAny;

		public CLPLessonPlanBrowser()
		{
			CLPCache.Populate(); // CLP Cache MUST be populated before population of any instances of classes within SharedProcesses.
			fillLookups();
		}

		private void fillLookups()
		{
			Subjects = CLPCache.Subjects;
			PlanningCohorts = CLPCache.PlanningCohorts;

			// The any-employee and any-class are built here rather than taken from CLPCache, with
			// CLPCache.AnyText in their name fields and their IDs left as a new instance holds
			// them.
			EmployeeAny = new CLPEmployeeSummary();
			EmployeeAny.Surname = CLPCache.AnyText;

			ClassAny = new CLPClassSummary();
			ClassAny.PopulateModeAttribute.Value = CLPClassSummary.VIRTUAL_POPULATE_MODE;
			ClassAny.ShortNameAttribute.Value = CLPCache.AnyText;
			ClassAny.DescriptionAttribute.Value = CLPCache.AnyText;

			SubjectAny = CLPCache.SubjectAny;
			PlanningCohortAny = CLPCache.PlanningCohortAny;
		}

		/// <param name="employee">Employee.</param> 
		/// <param name="_class">Class.</param> 
		/// <param name="subject">Subject.</param> 
		/// <param name="planningCohort">Planning Cohort.</param> 
		/// <param name="effectiveDate">Effective Date.</param> 
		/// <returns>CLPLesson Plan Delivery Summarys.</returns>
		[DatabaseCommand("symetro.clp_pix_CLPLessonPlanBrowser_Browse")]
		public CLPLessonPlanDeliverySummarys Browse(CLPEmployeeSummary employee, 
					                                CLPClassSummary _class, 
					                                CLPSubjectSummary subject, 
					                                CLPPlanningCohortSummary planningCohort, 
					                                DateTime effectiveDate)
		{
			if (employee == null)
			{
				employee = EmployeeAny;
			}

			if (_class == null)
			{
				_class = ClassAny;
			}

			if (subject == null)
			{
				subject = SubjectAny;
			}

			if (planningCohort == null)
			{
				planningCohort = PlanningCohortAny;
			}

			// DateTime.MinValue, the default for an unset DateTime, is taken to mean today.
			if (effectiveDate == DateTime.MinValue)
			{
				effectiveDate = DateTime.Today;
			}

			IDbCommand databaseCommand = createDatabaseCommandFromAttribute();
			databaseCommand.CommandType = CommandType.StoredProcedure;

			addCommandParameter(databaseCommand, "@person_id", employee.PersonIDAttribute);
			addCommandParameter(databaseCommand, "@class_id", _class.ClassIDAttribute);
			addCommandParameter(databaseCommand, "@subject", ReplaceWildcards(subject.Code));
		
			// The any-cohort is recognised by its name equalling AnyText and is sent as the
			// any-wildcard, which then goes through ReplaceWildcards as the subject code does.
			string expandedPlanningCohortName = planningCohort.Name == CLPCache.AnyText ? 
													Cache.WildcardAny : planningCohort.Name;
			addCommandParameter(databaseCommand, "@planning_cohort", ReplaceWildcards(expandedPlanningCohortName));
		
			addCommandParameter(databaseCommand, "@effective_date", effectiveDate);
		
			DataTable dataTable = Cache.CurrentDatabase.RetrieveDataTable(databaseCommand);
		
			return new CLPLessonPlanDeliverySummarys(dataTable);
		}
	}
}
