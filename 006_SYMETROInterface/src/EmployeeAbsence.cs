using System;
using System.Net;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;

namespace SYMETROInterface
{
    /*
     * <employee_absence>
     *  <employee_id></employee_id>
     *  <employee_absence_id></employee_absence_id>   (edit only)
     *  <absence_type></absence_type>
     *  <illness_category></illness_category>         (optional)
     *  <pay_rate></pay_rate>                         (optional)
     *  <start_date></start_date>
     *  <end_date></end_date>                         (optional)
     *  <notes></notes>                               (optional)
     * </employee_absence>
     *
     * The ids of absence_type, illness_category and pay_rate are those of the lookups document.
     * */
    public class EmployeeAbsence
    {
        /// <summary>
        /// Adds an absence to the employee; false when the employee is unknown or the absence is
        /// not valid (e.g. an unknown absence type).
        /// </summary>
        public static bool writeEmployeeAbsence(string xml)
        {
            XmlDocument doc = loadPayload(xml);

            EditEmployee editEmployee = loadEmployee(doc);
            if (editEmployee == null)
            {
                return false;
            }

            StaffAbsence absence = new StaffAbsence();
            fillAbsence(absence, doc);
            editEmployee.Employee.Absences.Add(absence);

            return editEmployee.Save();
        }

        /// <summary>
        /// Changes one of the employee's absences; false when the employee or the absence is unknown
        /// or the result is not valid.
        /// </summary>
        public static bool editEmployeeAbsence(string xml)
        {
            XmlDocument doc = loadPayload(xml);

            EditEmployee editEmployee = loadEmployee(doc);
            if (editEmployee == null)
            {
                return false;
            }

            StaffAbsence absence = editEmployee.Employee.Absences.ItemByID(int.Parse(doc.SelectSingleNode("/employee_absence/employee_absence_id").InnerText));
            if (absence == null)
            {
                return false;
            }

            fillAbsence(absence, doc);

            return editEmployee.Save();
        }

        /// <summary>
        /// Removes one of the employee's absences; false when the employee or the absence is unknown.
        /// </summary>
        public static bool deleteEmployeeAbsence(int employeeId, int absenceId)
        {
            EditEmployee editEmployee = new EditEmployee();
            editEmployee.Load(employeeId, DateTime.Now);
            if (editEmployee.Employee.ID == -1)
            {
                return false;
            }

            StaffAbsence absence = editEmployee.Employee.Absences.ItemByID(absenceId);
            if (absence == null)
            {
                return false;
            }

            editEmployee.Employee.Absences.Remove(absence);

            return editEmployee.Save();
        }

        private static XmlDocument loadPayload(string xml)
        {
            // The payload arrives with its markup escaped, like the behaviour writebacks.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(WebUtility.HtmlDecode(xml));
            return doc;
        }

        private static EditEmployee loadEmployee(XmlDocument doc)
        {
            SYMETRO.Processes.EmployeeCache.Populate();

            EditEmployee editEmployee = new EditEmployee();
            editEmployee.Load(int.Parse(doc.SelectSingleNode("/employee_absence/employee_id").InnerText), DateTime.Now);

            // An ID of -1 means no employee has the given id.
            return editEmployee.Employee.ID == -1 ? null : editEmployee;
        }

        private static void fillAbsence(StaffAbsence absence, XmlDocument doc)
        {
            absence.AbsenceType = (AbsenceType)SYMETRO.Entities.EmployeeCache.AbsenceTypes.ItemByID(int.Parse(doc.SelectSingleNode("/employee_absence/absence_type").InnerText));
            absence.IllnessCategory = (IllnessCategory)SYMETRO.Entities.EmployeeCache.IllnessCategorys.ItemByID(getOptionalIntValue(doc, "illness_category"));
            absence.PayRate = (AbsencePayRate)SYMETRO.Entities.EmployeeCache.AbsencePayRates.ItemByID(getOptionalIntValue(doc, "pay_rate"));
            absence.StartDate = DateTime.Parse(doc.SelectSingleNode("/employee_absence/start_date").InnerText);
            absence.EndDate = getOptionalDateValue(doc, "end_date");
            absence.Notes = getOptionalValue(doc, "notes");
        }

        private static string getOptionalValue(XmlDocument doc, string name)
        {
            XmlNode node = doc.SelectSingleNode("/employee_absence/" + name);
            return node == null ? "" : node.InnerText;
        }

        private static int getOptionalIntValue(XmlDocument doc, string name)
        {
            string value = getOptionalValue(doc, name);
            return value == "" ? -1 : int.Parse(value);
        }

        private static DateTime getOptionalDateValue(XmlDocument doc, string name)
        {
            string value = getOptionalValue(doc, name);
            return value == "" ? DateTime.MinValue : DateTime.Parse(value);
        }
    }
}
