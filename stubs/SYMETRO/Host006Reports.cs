// Part of the stand-in for the SYMETRO host: the report runner. It keeps imported
// report definitions by name in the store and runs a report over one of the store's tables
// (Host006Data.cs), applying the parameters passed, giving <SuperStarReport><Record>… XML.
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using SYMETRO.Entities;

namespace SYMETRO.Reporting
{
    // A definition (the stand-in's own format), e.g. Reports/NORVELOR_VERIFY_ACHIEVEMENTS_V1.RptDef:
    // <ReportDefinition name="NORVELOR_VERIFY_ACHIEVEMENTS_V1" table="achievements">
    //   <Field name="id" column="id"/>                 one element per field of a Record
    //   <Field name="description" column="comments"/>
    //   <Filter prompt="descriptioncontains" column="comments" condition="contains"/>
    //   <Filter prompt="idgreaterthan" column="id" condition="greaterthan"/>
    // </ReportDefinition>
    // condition: equals, contains, greaterthan, lessthan (numbers compare as numbers). A filter
    // applies when the parameters hold a Parameter whose PromptText is its prompt:
    // <ReportParameters><Parameter><PromptText>idgreaterthan</PromptText><Values><Integer>5</Integer></Values></Parameter></ReportParameters>
    public static class ReportRunner
    {
        /// <summary>Keeps the definition under its name (replacing one of that name); returns the name.</summary>
        public static string Import(string definition)
        {
            var d = new XmlDocument();
            d.LoadXml(definition);
            var def = d.DocumentElement;
            string name = def.GetAttribute("name");
            if (def.Name != "ReportDefinition" || name == "" || def.GetAttribute("table") == "")
                throw new FormatException("Not a report definition with a name and a table");
            var store = Data.Current.Doc;
            foreach (var old in store.DocumentElement.SelectNodes("report").Cast<XmlElement>().Where(r => r.GetAttribute("name") == name).ToList())
                store.DocumentElement.RemoveChild(old);
            var kept = (XmlElement)store.DocumentElement.AppendChild(store.CreateElement("report"));
            kept.SetAttribute("name", name);
            kept.AppendChild(store.ImportNode(def, true));
            Data.Save();
            return name;
        }

        /// <summary>Runs the named report with the parameters (none when empty); null when no report has the name.</summary>
        public static XmlDocument Run(string name, string parameters)
        {
            var def = Data.Current.Doc.DocumentElement.SelectNodes("report").Cast<XmlElement>()
                .FirstOrDefault(r => r.GetAttribute("name") == name)?.SelectSingleNode("ReportDefinition") as XmlElement;
            if (def == null) return null;
            var values = new XmlDocument();
            if (!string.IsNullOrWhiteSpace(parameters)) values.LoadXml(parameters);
            var filters = def.SelectNodes("Filter").Cast<XmlElement>()
                .Select(f => (f, value: values.DocumentElement?.SelectNodes("Parameter").Cast<XmlElement>()
                    .FirstOrDefault(p => string.Equals(p["PromptText"]?.InnerText, f.GetAttribute("prompt"), StringComparison.OrdinalIgnoreCase))
                    ?.SelectSingleNode("Values/*")?.InnerText))
                .Where(x => x.value != null).ToList();

            var result = new XmlDocument();
            var top = result.AppendChild(result.CreateElement("SuperStarReport"));
            foreach (var row in Data.Rows(def.GetAttribute("table")).Where(r => filters.All(x => Holds(r.S(x.f.GetAttribute("column")), x.f.GetAttribute("condition"), x.value))))
            {
                var record = top.AppendChild(result.CreateElement("Record"));
                foreach (XmlElement field in def.SelectNodes("Field"))
                    record.AppendChild(result.CreateElement(field.GetAttribute("name"))).InnerText = row.S(field.GetAttribute("column"));
            }
            return result;
        }

        static bool Holds(string value, string condition, string wanted)
        {
            bool numbers = decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal a)
                         & decimal.TryParse(wanted, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal b);
            int order = numbers ? a.CompareTo(b) : string.Compare(value, wanted, StringComparison.OrdinalIgnoreCase);
            switch (condition)
            {
                case "contains": return value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
                case "greaterthan": return order > 0;
                case "lessthan": return order < 0;
                case "equals": return order == 0;
                default: throw new FormatException("Unknown report filter condition: " + condition);
            }
        }
    }
}
