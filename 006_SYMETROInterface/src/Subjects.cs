/*
 * Lists all subjects from CLPSubjectBrowser by browsing with any-value wildcards for code, NC year
 * and active state. It builds a Subjects document with one Subject element per summary, holding
 * its id, code, title and active value as text.
 */
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Processes;
using ThirdPartyProcesses;
using ApplicationDatabaseLibrary;

namespace SYMETROInterface
{
    public class Subjects
    {
        public static XmlDocument getSubjects()
        {
            XmlDocument xmlOutput = new XmlDocument();

            CLPSubjectSummarys subjects = new CLPSubjectSummarys();
            CLPSubjectBrowser tp = new CLPSubjectBrowser();

            /* Create data */
            subjects = tp.Browse(SYMETRO.Entities.Cache.WildcardAny, tp.NCYearAny, tp.ActiveAny);

            /* Load into XML Doc  */
            XmlNode s = xmlOutput.CreateElement("Subjects");

            foreach (CLPSubjectSummary subject in subjects)
            {
                XmlNode su = xmlOutput.CreateElement("Subject");
                s.AppendChild(su);

                XmlNode xml_ID = xmlOutput.CreateElement("SubjectID");
                xml_ID.AppendChild(xmlOutput.CreateTextNode(subject.SubjectCodeID.ToString()));
                su.AppendChild(xml_ID);

                XmlNode xml_Code = xmlOutput.CreateElement("SubjectCode");
                // The code, title and active text come from each attribute object's ToString.
                xml_Code.AppendChild(xmlOutput.CreateTextNode(subject.CodeAttribute.ToString()));
                su.AppendChild(xml_Code);

                XmlNode xml_Name = xmlOutput.CreateElement("SubjectName");
                xml_Name.AppendChild(xmlOutput.CreateTextNode(subject.TitleAttribute.ToString()));
                su.AppendChild(xml_Name);

                XmlNode xml_Active = xmlOutput.CreateElement("SubjectActive");
                xml_Active.AppendChild(xmlOutput.CreateTextNode(subject.ActiveAttribute.ToString()));
                su.AppendChild(xml_Active);

                // su is already appended as the last child, so this call puts it back in the same
                // place and changes nothing.
                s.AppendChild(su);
            }

            // The root is attached only after the loop; with no subjects the document holds an
            // empty Subjects element.
            xmlOutput.AppendChild(s);

            return xmlOutput;
        }
    }
}
