/*
 * Gathers every line-manager link of the employees returned by the current and leaving filters
 * into string dictionaries, one per link. It then hands the list to XmlBuilder to produce the
 * employee_hierarchy document. Each summary from BrowseEmployee is reloaded through one shared
 * EditEmployee to reach its LineManagers, and every date passes through getDateString so unset
 * dates come out empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;

namespace SYMETROInterface
{
    public class EmployeeHierarchy
    {
        /// <summary>
        /// Returns the line managers of the employees employed today, one line_manager element per
        /// employee and manager, e.g. employee_id 3 managed by manager_id 1 since 2020-09-01.
        /// </summary>
        public static XmlDocument getEmployeeHierarchy()
        {
            var records = new List<Dictionary<string, string>>();

            // A single EditEmployee is reused for every employee, so LineManagers is read straight
            // after that employee's own Load call.
            var editEmployee = new EditEmployee();
            // Employees leaving at a later date are still employed today.
            foreach (var filter in new[] { EmployeeFilter.CurrentEmployee, EmployeeFilter.LeavingEmployee })
            {
                var browseEmployee = new BrowseEmployee();
                browseEmployee.Load(
                    filter, Cache.WildcardAny, Cache.WildcardAny, Cache.WildcardAny, Cache.WildcardAny,
                    Cache.WildcardAny, Cache.WildcardAny, false, DateTime.Now);

                foreach (EmployeeSummary employee in browseEmployee.Employees)
                {
                    editEmployee.Load(employee.ID, DateTime.Now);

                    foreach (LineManager lineManager in editEmployee.Employee.LineManagers)
                    {
                        var record = new Dictionary<string, string>();
                        record["employee_id"] = employee.ID.ToString();
                        record["manager_id"] = lineManager.Manager.ID.ToString();
                        // An unset end date (DateTime.MinValue) becomes an empty string, so an
                        // open-ended link gives an empty end_date.
                        record["start_date"] = getDateString(lineManager.StartDate);
                        record["end_date"] = getDateString(lineManager.EndDate);
                        records.Add(record);
                    }
                }
            }

            XmlBuilder builder = new XmlBuilder(records);
            builder.BaseElementName = "employee_hierarchy";
            builder.ChildElementName = "line_manager";
            builder.Build();

            return builder.Result;
        }

        private static string getDateString(DateTime dateTime)
        {
            return dateTime == DateTime.MinValue ? "" : dateTime.ToString("yyyy-MM-dd");
        }
    }
}
