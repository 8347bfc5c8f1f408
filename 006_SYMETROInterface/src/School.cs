/*
 * Parses the XML text from TPSchool.GetXmlChangedSchool, called with the current local time, into
 * a new XmlDocument and returns it.
 */
using SYMETRO.Processes;
using System;
using System.Xml;

namespace SYMETROInterface
{
    public class School
    {
        public static XmlDocument getSchool()
        {
            XmlDocument result = new XmlDocument();

            TPSchool tpSchool = new TPSchool();

            result.InnerXml = tpSchool.GetXmlChangedSchool(DateTime.Now);

            return result;
        }
    }
}
