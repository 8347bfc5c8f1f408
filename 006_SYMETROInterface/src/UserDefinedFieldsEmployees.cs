using System;
using System.Xml;
using System.IO;
using System.Text;
using SYMETRO.Processes;

namespace SYMETROInterface
{
    public class UserDefinedFieldsEmployees
    {
        /// <summary>
        /// Expects a comma-separated list of employee IDs, e.g. "12,40"; each ID's fields are
        /// written as separate udf elements under a single udfs root.
        /// </summary>
        public static XmlDocument GetFields(string EmployeesString)
        {
            string[] Employees = EmployeesString.Split(',');

            XmlDocument doc = new XmlDocument();

            MemoryStream ms = new MemoryStream();

            // set writer settings
            XmlWriterSettings settings = new XmlWriterSettings();
            // UTF-8 without a byte order mark, so the decoded string starts directly with the XML
            // declaration and can be assigned to InnerXml.
            settings.Encoding = new UTF8Encoding(false);
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.Indent = true;

            EditEmployee editEmployee = new EditEmployee();

            // write to memory
            using (XmlWriter writer = XmlWriter.Create(ms, settings))
            {
                // create xml
                writer.WriteStartElement("udfs");
                // insert people data
                foreach (string strEmployee in Employees)
                {
                    // An ID that fails to parse or load is skipped silently; if it fails partway,
                    // udf elements already written for it remain, and one left open is closed.
                    bool udfOpen = false;
                    try
                    {
                        // One EditEmployee is reused for every ID, so each Load replaces the
                        // previous employee.
                        editEmployee.Load(Int32.Parse(strEmployee), DateTime.Now);
                        foreach (SYMETRO.Entities.UDFValue aUDF in editEmployee.Employee.UDFValues)
                        {
                            // prepare person data node
                            writer.WriteStartElement("udf");
                            udfOpen = true;
                            writer.WriteElementString("empl", strEmployee);
                            writer.WriteElementString("desc", aUDF.FieldAttribute.Value.Description);
                            writer.WriteElementString("type", aUDF.FieldTypeCode.ToString());
                            writer.WriteElementString("val", aUDF.ToString());
                            writer.WriteElementString("code", aUDF.FieldAttribute.Value.Code);
                            writer.WriteElementString("id", aUDF.FieldAttribute.Value.ID.ToString());
                            writer.WriteEndElement();
                            udfOpen = false;
                        }
                    }
                    catch (Exception)
                    {
                        if (udfOpen) writer.WriteEndElement();
                    }
                }


                // complete xml
                writer.WriteEndElement();

                // write out
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }

            // feed in the built xml
            doc.InnerXml = Encoding.UTF8.GetString(ms.ToArray());

            // return the document
            return doc;
        }
    }
}
