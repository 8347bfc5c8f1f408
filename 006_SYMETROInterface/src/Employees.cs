/*
 * Builds flat string dictionaries describing staff records, one per employee found by the browse
 * filters that the enabled scopes select. The EnabledScopes setter, called by the constructor, is
 * the only place EmployeeFilters is assigned. FetchAllEmployees browses each filter in turn, loads
 * each summary's full record, chooses a "T"/"F" current flag and passes the record to
 * TransformEmployee. TransformEmployee always copies the base fields and adds address, teacher and
 * cultural fields only when the matching scope string is enabled. Dates go through getDateString,
 * which turns DateTime.MinValue into null.
 */
using SYMETRO.Entities;
using SYMETRO.Entities.DinnerMoney;
using SYMETRO.Processes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYMETROInterface
{
    public class Employees
    {
        /// <summary>
        /// Scope strings are matched by exact, case-sensitive comparison in both the setter and
        /// TransformEmployee.
        /// </summary>
        List<string> _enabledScopes;

        private List<string> EnabledScopes
        {
            get => _enabledScopes;
            // Assigning scopes also rebuilds EmployeeFilters: "employee_former" selects only the
            // former-employee filter, and anything else selects current, leaving and future. For
            // example, ["employee_contact_details"] yields those three filters. A null list throws
            // ArgumentNullException from Any.
            set
            {
                _enabledScopes = value;
                var listFilters = new List<EmployeeFilter>();
                if (value.Any(item => item == "employee_former"))
                {
                    listFilters.Add(EmployeeFilter.FormerEmployee);
                }
                else
                {
                    listFilters.Add(EmployeeFilter.CurrentEmployee);
                    listFilters.Add(EmployeeFilter.LeavingEmployee);
                    listFilters.Add(EmployeeFilter.FutureEmployee);
                }
                EmployeeFilters = listFilters;
            }
        }

        private List<EmployeeFilter> EmployeeFilters;

        public Employees(List<string> scopes)
        {
            EnabledScopes = scopes;
        }

        /// <summary>
        /// Records are appended filter by filter in browse order, with no merging across filters;
        /// an empty browse adds nothing.
        /// </summary>
        public List<Dictionary<string, string>> FetchAllEmployees()
        {
            var employeesData = new List<Dictionary<string, string>>();
            var editEmployee = new EditEmployee();
            foreach (var filter in EmployeeFilters)
            {
                var currentEmployees = new List<EmployeeSummary>();
                // Only the former-employee pass needs the current list, so someone returned by
                // both browses can still be flagged current. ToList materializes it once, so each
                // later Any check does not run a new browse.
                if (filter == EmployeeFilter.FormerEmployee)
                {
                    currentEmployees = GetCurrentEmployees().ToList();
                }

                var browseEmployee = new BrowseEmployee();
                browseEmployee.Load(
                    filter, Cache.WildcardAny, Cache.WildcardAny, Cache.WildcardAny, Cache.WildcardAny,
                    Cache.WildcardAny, Cache.WildcardAny, false, DateTime.Now);

                foreach (EmployeeSummary basicEmployee in browseEmployee.Employees)
                {
                    // One EditEmployee is reused for every summary, so its Employee is read right
                    // after each Load and before the next one.
                    editEmployee.Load(basicEmployee.ID, DateTime.Now);

                    // A loaded ID of -1 is treated as nothing found, and no output is produced for
                    // that summary.
                    if (editEmployee.Employee.ID == -1) // Don't follow null objects.
                    {
                        continue;
                    }

                    // Leaving and future employees get "F" and current-filter records get "T".
                    // Former-filter records also get "T" when their ID is in the current list; for
                    // example, ID 42 returned by both browses gives "T".
                    var employeeCurrentFlag = "F";
                    if (
                        // Employee found with current scope.
                        currentEmployees.Any(employee => employee.ID == basicEmployee.ID) ||
                        // Employee is current.
                        filter == EmployeeFilter.CurrentEmployee
                    )
                    {
                        employeeCurrentFlag = "T";
                    }

                    var employeeData = TransformEmployee(editEmployee.Employee, employeeCurrentFlag);

                    employeesData.Add(employeeData);
                }
            }

            return employeesData;
        }

        /// <summary>
        /// Title, Gender and the scoped groups add their keys only when present, while other keys
        /// may hold null when the source field is null.
        /// </summary>
        private Dictionary<string, string> TransformEmployee(Employee employee, string employeeCurrentFlag)
        {
            // insert person info
            var employeeData = new Dictionary<string, string>();
            employeeData["mis_id"] = employee.ID.ToString();
            if (employee.Title != null)
            {
                employeeData["title"] = employee.Title.ToString();
            }

            // forename takes the chosen name and legal_forename the Forename field; EmployeeCode
            // feeds both initials and, under demographics, staff_code.
            employeeData["forename"] = employee.ChosenName;
            employeeData["surname"] = employee.Surname;
            employeeData["initials"] = employee.EmployeeCode;
            employeeData["middle_names"] = employee.MiddleName;
            employeeData["legal_forename"] = employee.Forename;
            employeeData["legal_surname"] = employee.LegalSurname;
            if (employee.Gender != null)
            {
                employeeData["gender"] = employee.Gender.Code;
            }
            employeeData["date_of_birth"] = getDateString(employee.DateOfBirth);
            employeeData["external_id"] = employee.EmployeeId;
            employeeData["employee_payroll_number"] = employee.EmployeePayrollNumber;

            // insert address
            if (EnabledScopes.Any(item => item == "employee_contact_details"))
            {
                // Only the first current address whose type description is exactly "Home" is
                // copied; if none matches, no address keys are written.
                var addresses = employee.Addresses.GetCurrentAddresses(DateTime.Now);

                foreach (PersonAddress address in addresses)
                {
                    if (address.AddressType.Description == "Home")
                    {
                        employeeData["address_house_number"] = address.HouseNumber;
                        employeeData["address_house_name"] = address.HouseName;
                        employeeData["address_apartment"] = address.Apartment;
                        employeeData["address_street"] = address.Street;
                        employeeData["address_district"] = address.District;
                        employeeData["address_town"] = address.Town;
                        employeeData["address_county"] = address.County;
                        employeeData["address_postcode"] = address.Postcode;
                        // With no country the loop still stops, so address_country is absent
                        // rather than null.
                        if (address.Country == null)
                        {
                            break;
                        }
                        employeeData["address_country"] = address.Country.ToString();
                        break;

                    }
                }
            }

            // insert teacher info 
            if (EnabledScopes.Any(item => item == "employee_demographics"))
            {
                employeeData["teaching_staff"] = employee.Teacher ? "T" : "F";

                employeeData["teacher_number"] = employee.TeacherNumber;

                // Numbers longer than 3 characters without a slash get one after the second
                // character, e.g. "1234567" becomes "12/34567"; a null teacher number is left as it is.
                if (employeeData["teacher_number"]?.Length > 3 && !employeeData["teacher_number"].Contains("/"))
                {
                    employeeData["teacher_number"] = employee.TeacherNumber.Insert(2, "/");
                }

                if (employee.TeacherCategory != null)
                {
                    employeeData["teacher_category"] = employee.TeacherCategory.Description;
                }
                if (employee.TeacherStatus != null)
                {
                    employeeData["qualified_teacher_status"] = employee.TeacherStatus.Description;
                }
                // Unset dates come back as null, so these keys exist but may hold null.
                employeeData["employment_start_date"] = getDateString(employee.EmploymentStartDate);
                employeeData["employment_end_date"] = getDateString(employee.EmploymentEndDate);
                employeeData["local_authority_start_date"] = getDateString(employee.LocalAuthorityStartDate);
                employeeData["role_text"] = employee.RoleText;
                employeeData["staff_code"] = employee.EmployeeCode;
            }

            // insert extra demographics info
            if (EnabledScopes.Any(item => item == "employee_cultural"))
            {
                // Marital status, religion and ethnicity are each written only when their
                // attribute's Value is set.
                if (employee.MaritalStatusAttribute.Value != null)
                {
                    employeeData["marital_status"] = employee.MaritalStatusAttribute.Value.Description;
                }

                if (employee.NextOfKin != null && employee.NextOfKin.RelationshipType != null)
                {
                    employeeData["next_of_kin_relationship_type"] = employee.NextOfKin.RelationshipType.ToString();
                }
                if (employee.ReligionAttribute.Value != null)
                {
                    employeeData["religion"] = employee.ReligionAttribute.Value.Description;
                }

                if (employee.EthnicityAttribute.Value != null)
                {
                    employeeData["ethnicity"] = employee.EthnicityAttribute.Value.Description;
                    employeeData["ethnicity_code"] = employee.EthnicityAttribute.Value.Code;
                }

                if (employee.DietaryNeeds.Count > 0)
                {
                    // Only active EmployeeDietaryNeed items are kept, and their descriptions are
                    // joined with ", ". For example, active "Vegan" and "Nut allergy" give "Vegan,
                    // Nut allergy"; if none are active, the key holds an empty string.
                    var dietaryNames = employee.DietaryNeeds.OfType<EmployeeDietaryNeed>()
                        .Where(dietaryNeed => dietaryNeed.Active).ToList()
                        .Select(dietaryNeed => dietaryNeed.Description).ToList();
                    string dietaryNeeds = string.Join(", ", dietaryNames);

                    employeeData["dietary_needs"] = dietaryNeeds;
                }
            }

            employeeData["current"] = employeeCurrentFlag;

            return employeeData;
        }

        /// <summary>
        /// Uses the same browse arguments as the main loop. Cast is lazy and throws
        /// InvalidCastException, when enumerated, for any element that is not an EmployeeSummary.
        /// </summary>
        private IEnumerable<EmployeeSummary> GetCurrentEmployees()
        {
            var browseEmployee = new BrowseEmployee();
            browseEmployee.Load(
                EmployeeFilter.CurrentEmployee, Cache.WildcardAny, Cache.WildcardAny, Cache.WildcardAny, Cache.WildcardAny,
                Cache.WildcardAny, Cache.WildcardAny, false, DateTime.Now);

            return browseEmployee.Employees.Cast<EmployeeSummary>();
        }

        private string getDateString(DateTime dateTime)
        {
            // DateTime.MinValue stands for an unset date and becomes null. Any other value is
            // formatted year-month-day with zero-padded parts; for example, month 3, day 5 ends in
            // "-03-05".
            if (dateTime.Equals(DateTime.MinValue))
            {
                return null;
            }

            return dateTime.ToString("yyyy-MM-dd");
        }
    }
}
