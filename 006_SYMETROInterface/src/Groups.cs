/*
 * Builds the staff-joins document by walking the cached groups and, inside each group, its staff
 * links, so a member linked to three groups yields three StaffJoin elements. The Populate call on
 * the SYMETRO.Processes cache runs before the SYMETRO.Entities cache is enumerated.
 */
using System;
using System.Xml;
using SYMETRO.Entities;

namespace SYMETROInterface
{
    public class Groups
    {
        /// <summary>
        /// Returns one StaffJoin element per member of staff joined to a group, with the group's
        /// id, code, name and type and the join's role and dates (yyyy-MM-dd, empty when unset).
        /// </summary>
        public static XmlDocument getStaffJoins()
        {
            // Runs before GroupCache.Groups is enumerated below; the two GroupCache names live in
            // different namespaces.
            SYMETRO.Processes.GroupCache.Populate();

            XmlDocument xmlOutput = new XmlDocument();
            XmlNode joins = xmlOutput.AppendChild(xmlOutput.CreateElement("StaffJoins"));

            foreach (Group group in SYMETRO.Entities.GroupCache.Groups)
            {
                foreach (GroupStaffLink staff in group.StaffLinks)
                {
                    XmlNode join = joins.AppendChild(xmlOutput.CreateElement("StaffJoin"));
                    join.AppendChild(xmlOutput.CreateElement("GroupID")).InnerText = group.ID.ToString();
                    join.AppendChild(xmlOutput.CreateElement("GroupCode")).InnerText = group.Code;
                    // GroupName is filled from the group's Description property.
                    join.AppendChild(xmlOutput.CreateElement("GroupName")).InnerText = group.Description;
                    join.AppendChild(xmlOutput.CreateElement("GroupType")).InnerText = group.Type;
                    join.AppendChild(xmlOutput.CreateElement("EmployeeID")).InnerText = staff.Employee.ID.ToString();
                    join.AppendChild(xmlOutput.CreateElement("Role")).InnerText = staff.Role;
                    join.AppendChild(xmlOutput.CreateElement("StartDate")).InnerText = getDateString(staff.StartDate);
                    join.AppendChild(xmlOutput.CreateElement("EndDate")).InnerText = getDateString(staff.EndDate);
                }
            }

            return xmlOutput;
        }

        private static string getDateString(DateTime dateTime)
        {
            // DateTime.MinValue marks an unset date and becomes an empty string; any other date
            // keeps only its day, so 5 March 2021 at 14:00 gives 2021-03-05.
            return dateTime == DateTime.MinValue ? "" : dateTime.ToString("yyyy-MM-dd");
        }
    }
}
