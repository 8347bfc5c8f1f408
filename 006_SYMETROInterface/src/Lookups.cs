/*
 * Builds one XML document of lookup code lists for behaviour, achievements, events, bullying and
 * employee absence. It first fills the SYMETRO caches, then streams each collection through an
 * XmlWriter into memory. Each list becomes a container element with one child per item, holding
 * code, description, active flag and id, and some lists add more fields. Each list has its own try
 * block, so a list whose collection throws is cut short and writing goes on with the next list.
 * The finished bytes are decoded and parsed back into an XmlDocument for the caller.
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
    public class Lookups
    {
        /// <summary>
        /// Apart from the caches it fills, it keeps no state: each call repopulates all seven
        /// caches and rebuilds the document from scratch.
        /// </summary>
        public static XmlDocument getLookups()
        {
            // Stays empty until the end, when it is filled from the finished buffer.
            XmlDocument xmlOutput = new XmlDocument();

            // The SYMETRO.Entities collections read below are filled by these Populate calls, so they
            // must all run before the writer starts.
            SYMETRO.Processes.LookupCache.Populate();
            SYMETRO.Processes.GroupCache.Populate();
            SYMETRO.Processes.PersonCache.Populate();
            SYMETRO.Processes.StudentCache.Populate();
            SYMETRO.Processes.SENCache.Populate();
            SYMETRO.Processes.BehaviourCache.Populate();
            // EmployeeCache feeds only the three employee lists at the end.
            SYMETRO.Processes.EmployeeCache.Populate();

            // All output goes into this in-memory buffer, which is read back only after the writer
            // is done, so nothing touches disk.
            MemoryStream mem = new MemoryStream();

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            // false suppresses the UTF-8 byte order mark, so the bytes decoded at the end start
            // directly with XML and not with a U+FEFF character.
            writerSettings.Encoding = new UTF8Encoding(false);
            // Document conformance makes the writer require exactly one root element, which the
            // lookups element provides for all the lists below.
            writerSettings.ConformanceLevel = ConformanceLevel.Document;
            // Indentation only shapes the buffered text; the reloaded XmlDocument keeps its
            // default PreserveWhitespace of false, so that whitespace is not kept as nodes.
            writerSettings.Indent = true;

            // The using block disposes the writer even if a statement outside the per-list try
            // blocks throws.
            using (XmlWriter xmlWriter = XmlWriter.Create(mem, writerSettings))
            {
                // The root element stays open until WriteEndDocument in the last list closes it.
                xmlWriter.WriteStartElement("lookups");

                /* Behaviour Types */
                bool entryOpen = false;
                try
                {
                    xmlWriter.WriteStartElement("behaviour_types");
                    // An empty collection leaves behaviour_types with no children, and the writer
                    // then emits it as a self-closing element.
                    foreach (NegBehaviourType typ in SYMETRO.Entities.StudentCache.NegBehaviourTypes)
                    {
                        xmlWriter.WriteStartElement("behaviour_type");
                        // True only while an entry element is open, so the catch knows whether to
                        // close two elements or just the list; it is cleared after each entry's
                        // end tag.
                        entryOpen = true;
                        // WriteElementString escapes ampersands and angle brackets in the text, so
                        // descriptions that contain them stay well-formed.
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        // Booleans are written lowercase by hand, because bool.ToString would give
                        // True or False.
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        // points and bullying_type are read through the Value of attribute objects
                        // rather than plain properties; only this list has bullying_type, written
                        // lowercase like active.
                        xmlWriter.WriteElementString("points", typ.PointsAttribute.Value.ToString());
                        xmlWriter.WriteElementString("bullying_type", typ.IsBullyingTypeAttribute.Value ? "true" : "false");

                        xmlWriter.WriteEndElement();
                        entryOpen = false;
                    }
                    // Closes behaviour_types after the last entry; on this path entryOpen is
                    // already false.
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                    // An entry that failed partway is closed with its list, so the lists after it
                    // stay beside it.
                    if (entryOpen) xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    // Cleared so the achievement list starts with the flag down; that list's catch
                    // relies on the flag being true only while its own entry is open.
                    entryOpen = false;
                }

                /* Achievement Types */
                try
                {
                    xmlWriter.WriteStartElement("achievement_types");
                    // Positive behaviour types are written as achievement types, with the same
                    // fields as behaviour types except bullying_type.
                    foreach (PosBehaviourType typ in SYMETRO.Entities.StudentCache.PosBehaviourTypes)
                    {
                        xmlWriter.WriteStartElement("achievement_type");
                        // Reuses entryOpen from the behaviour list; none of the lists after this
                        // one track it.
                        entryOpen = true;
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteElementString("points", typ.PointsAttribute.Value.ToString());

                        xmlWriter.WriteEndElement();
                        entryOpen = false;
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                    // An entry that failed partway is closed with its list, so the lists after it
                    // stay beside it.
                    if (entryOpen) xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }

                /* Bullying Modes */
                try
                {
                    // From here on the catch blocks are empty and no open entry is tracked: an
                    // exception is swallowed, and writing goes on with the next list's start
                    // element.
                    xmlWriter.WriteStartElement("bullying_modes");
                    // Bullying modes come from BehaviourCache. Like every list from here to the
                    // employee lists, each item has code, description, external_code, active,
                    // category_code and id.
                    foreach (BullyingMode typ in SYMETRO.Entities.BehaviourCache.BullyingModes)
                    {
                        xmlWriter.WriteStartElement("bullying_mode");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Event Statuses */
                try
                {
                    xmlWriter.WriteStartElement("event_statuses");
                    // EventStatuss is the collection's name as it stands in
                    // SYMETRO.Entities.StudentCache.
                    foreach (EventStatus typ in SYMETRO.Entities.StudentCache.EventStatuss)
                    {
                        xmlWriter.WriteStartElement("event_status");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Event Times */
                try
                {
                    xmlWriter.WriteStartElement("event_times");
                    // Event times, locations and subjects all come from StudentCache and share
                    // this six-field layout.
                    foreach (EventTime typ in SYMETRO.Entities.StudentCache.EventTimes)
                    {
                        xmlWriter.WriteStartElement("event_time");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Event Locations */
                try
                {
                    xmlWriter.WriteStartElement("event_locations");
                    foreach (EventLocation typ in SYMETRO.Entities.StudentCache.EventLocations)
                    {
                        xmlWriter.WriteStartElement("event_location");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Behaviour Activities */
                try
                {
                    xmlWriter.WriteStartElement("behaviour_activities");
                    // Behaviour activities and incident roles come from BehaviourCache, while the
                    // outcome lists come from StudentCache.
                    foreach (BehaviourActivity typ in SYMETRO.Entities.BehaviourCache.BehaviourActivitys)
                    {
                        xmlWriter.WriteStartElement("behaviour_activity");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Behaviour Outcomes */
                try
                {
                    xmlWriter.WriteStartElement("behaviour_outcomes");
                    // Negative outcomes are written as behaviour_outcome and positive outcomes
                    // below as achievement_outcome, following the behaviour and achievement naming
                    // of the type lists.
                    foreach (NegOutcome typ in SYMETRO.Entities.StudentCache.NegOutcomes)
                    {
                        xmlWriter.WriteStartElement("behaviour_outcome");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Achievement Outcomes */
                try
                {
                    xmlWriter.WriteStartElement("achievement_outcomes");
                    foreach (PosOutcome typ in SYMETRO.Entities.StudentCache.PosOutcomes)
                    {
                        xmlWriter.WriteStartElement("achievement_outcome");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Behaviour Roles */
                try
                {
                    xmlWriter.WriteStartElement("behaviour_roles");
                    // Incident roles are exported under the shorter element name behaviour_role.
                    foreach (BehaviourIncidentRole typ in SYMETRO.Entities.BehaviourCache.BehaviourIncidentRoles)
                    {
                        xmlWriter.WriteStartElement("behaviour_role");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Event Subjects */
                try
                {
                    xmlWriter.WriteStartElement("event_subjects");
                    foreach (EventSubject typ in SYMETRO.Entities.StudentCache.EventSubjects)
                    {
                        xmlWriter.WriteStartElement("event_subject");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("external_code", typ.ExternalCode);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("category_code", typ.CategoryCode);
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }


                /* Employee Absence Types */
                try
                {
                    // The three employee lists come from EmployeeCache and have only code,
                    // description, active and id, with no external_code or category_code.
                    xmlWriter.WriteStartElement("absence_types");
                    foreach (AbsenceType typ in SYMETRO.Entities.EmployeeCache.AbsenceTypes)
                    {
                        xmlWriter.WriteStartElement("absence_type");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Employee Illness Categories */
                try
                {
                    xmlWriter.WriteStartElement("illness_categories");
                    foreach (IllnessCategory typ in SYMETRO.Entities.EmployeeCache.IllnessCategorys)
                    {
                        xmlWriter.WriteStartElement("illness_category");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("id", typ.ID.ToString());

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                catch (Exception)
                {
                }

                /* Employee Authorised Pay Rates */
                try
                {
                    // The container and each entry share the element name authorised_pay_rate, so
                    // readers can tell them apart only by depth.
                    xmlWriter.WriteStartElement("authorised_pay_rate");
                    foreach (AbsencePayRate typ in SYMETRO.Entities.EmployeeCache.AbsencePayRates)
                    {
                        xmlWriter.WriteStartElement("authorised_pay_rate");
                        xmlWriter.WriteElementString("code", typ.Code);
                        xmlWriter.WriteElementString("description", typ.Description);
                        xmlWriter.WriteElementString("active", typ.Active ? "true" : "false");
                        xmlWriter.WriteElementString("id", typ.ID.ToString());
                        xmlWriter.WriteEndElement();
                    }

                    // WriteEndDocument closes every element still open, here the
                    // authorised_pay_rate container and the lookups root, so no WriteEndElement
                    // calls follow.
                    xmlWriter.WriteEndDocument();
                }
                catch (Exception)
                {
                }

                // Flushing pushes any buffered output into mem before the stream is read.
                xmlWriter.Flush();
                xmlWriter.Close();
            }


            // ToArray copies the whole buffer whatever its position; the UTF-8 text is parsed back
            // into xmlOutput so callers get a DOM rather than a stream.
            xmlOutput.InnerXml = Encoding.UTF8.GetString(mem.ToArray());

            return xmlOutput;
        }
    }
}
