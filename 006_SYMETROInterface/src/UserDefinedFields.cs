/*
 * Builds an XML document of the user-defined field values for each student in a comma-separated ID
 * list. Each ID is parsed and loaded through one reused read-only student editor. Every field
 * value becomes a udf element under a single udfs root. The XML is written to an in-memory stream
 * and then parsed back into the returned XmlDocument.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;

namespace SYMETROInterface
{
    public class UserDefinedFields
    {
        public static XmlDocument GetFields(string StudentsString)
        {
            // Every comma-separated piece is treated as one ID. An empty input gives one empty
            // piece, whose parse fails and is caught, which leaves just an empty udfs root.
            string[] myStudents = StudentsString.Split(',');
            XmlDocument fields = new XmlDocument();
            MemoryStream ms = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Passing false leaves out the byte-order mark, so the text decoded at the end starts
            // with the XML declaration instead of a BOM character.
            settings.Encoding = new UTF8Encoding(false);
            settings.ConformanceLevel = System.Xml.ConformanceLevel.Document;
            settings.Indent = true;
            // One editor serves all students, and each Load replaces the student it exposes.
            EditStudentInformationReadOnly eStudent = new EditStudentInformationReadOnly();

            using (XmlWriter writer = XmlWriter.Create(ms, settings))
            {
                writer.WriteStartElement("udfs");
                //Loop through returned students
                foreach (string s in myStudents)
                {
                    // Any failure for one student, including a bad ID or a field without an
                    // attribute, drops only that student's remaining fields; an element already
                    // opened is closed in the catch.
                    bool udfOpen = false;
                    try
                    {
                        //Load the students fields
                        eStudent.Load(new PersonID(int.Parse(s)), DateTime.Now);
                        foreach (UDFValue udfs in eStudent.Student.UDFValues)
                        {
                            writer.WriteStartElement("udf");
                            udfOpen = true;

                            // The ID is written as the original string piece, not as the parsed
                            // number.
                            writer.WriteElementString("stud", s.ToString());
                            writer.WriteElementString("desc", udfs.FieldAttribute.Value.Description);
                            writer.WriteElementString("type", udfs.FieldTypeCode.ToString());
                            writer.WriteElementString("val", udfs.ToString());
                            writer.WriteElementString("code", udfs.FieldAttribute.Value.Code);
                            writer.WriteElementString("id", udfs.FieldAttribute.Value.ID.ToString());
                            writer.WriteEndElement();
                            udfOpen = false;
                        }
                    }
                    catch (Exception)
                    {
                        if (udfOpen) writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            // Once the writer is closed, the stream holds the whole document, which is decoded and
            // parsed back here.
            fields.InnerXml = Encoding.UTF8.GetString(ms.ToArray());


            return fields;
        }
    }
}
