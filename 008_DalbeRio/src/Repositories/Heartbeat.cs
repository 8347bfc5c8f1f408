/*
 * Periodically reports this site and its registered schools to the remote service, then acts on
 * any XML instruction it sends back. startHeartbeatTimer sends one heartbeat at once and then a
 * timer repeats it, and both paths run postHeartbeat. postHeartbeat builds the payload with
 * writeHeartbeatPayload and posts it through Http. Unless the reply is "NO", it parses the reply
 * and passes it to Message.acceptMessage with the school's stored server, database and licence
 * key. The timer field is static, so all instances share one timer.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Timers;
using System.Xml;
using DalbeRio.Repositories.Symetro;

namespace DalbeRio.Repositories
{
    public class Heartbeat
    {
        static System.Timers.Timer aTimer;

        public void startHeartbeatTimer()
        {
            Console.WriteLine("Starting heartbeat service");
            // This first send runs synchronously on the caller's thread, before the timer exists.
            sendHeartbeat();
            // The 10 s interval given to the constructor is replaced below before the timer is
            // enabled, so the effective period is 60 * 1000 * 2 = 120 000 ms.
            aTimer = new System.Timers.Timer(10 * 1000);
            // Hook up the Elapsed event for the timer. 
            aTimer.Elapsed += sendHeartbeat;
            // Set the Interval to 2 minutes.
            aTimer.Interval = 60 * 1000 * 2;
            // Elapsed fires on a thread-pool thread, so a send that takes longer than the interval
            // can overlap the next one.
            aTimer.Enabled = true;
        }

        private void postHeartbeat()
        {
            var payload = writeHeartbeatPayload();

            Console.WriteLine("Sending heartbeat");
            Console.WriteLine("Heartbeat payload redacted");

            // On a failed request Http.Post returns a Response whose body is null. That null is
            // not "NO", so LoadXml(null) throws and the outer catch logs "No xml provided".
            DalbeRio.Repositories.Http.Response request = DalbeRio.Repositories.Http.sendStringPayload("symetro/heartbeat", payload);
            // The literal reply "NO" means there is no instruction to process.
            if (request.body() != "NO")
            {
                Console.WriteLine("Post message recived");
        
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(request.body());
        
                    try
                    {
                        // SelectSingleNode returns null for a missing element, and reading
                        // InnerText on a missing school_id, username or password node then throws
                        // into the inner catch.
                        var mainNode = doc.SelectSingleNode("/message/type");
                        var schoolIdNode = doc.SelectSingleNode("/message/school_id");
                        var reportIdNode = doc.SelectSingleNode("/message/report_id");
                        var symetroUsernameNode = doc.SelectSingleNode("/message/symetro_username");
                        var symetroPasswordNode = doc.SelectSingleNode("/message/symetro_password");
        
                        Database db = new Database();
                        // An unknown school id leaves config empty, so the indexers below throw
                        // and the inner catch handles it.
                        Dictionary<string, string> config = db.getSchoolConfigDetails(schoolIdNode.InnerText);
                        // Message.responseMessage is static, shared state, cleared before each
                        // instruction is handled.
                        Message.responseMessage = "";
                        Message.acceptMessage(doc, config["server"], config["database"], symetroUsernameNode.InnerText, symetroPasswordNode.InnerText, config["licence_key"], false);
                        doc = null;
                    }
                    catch (Exception e2)
                    {
                        Logging.catchException(e2);
                        Console.WriteLine(e2.ToString());
                        doc = null;
                    }
                }
                catch (Exception e1)
                {
                    Logging.catchException(e1);
                    Console.WriteLine("No xml provided");
                }
        
            }
        }

        public void sendHeartbeat(Object source, ElapsedEventArgs e)
        {
            postHeartbeat();
        }

        public void sendHeartbeat()
        {
            postHeartbeat();
        }

        /// <summary>
        /// Builds a &lt;heartbeat&gt; document holding the site_id setting (empty if unset), the
        /// local time as culture-formatted text, and one &lt;school&gt; element per stored school.
        /// The writer closes the shared memory stream, so the bytes are taken with ToArray, which
        /// still works after close.
        /// </summary>
        public string writeHeartbeatPayload()
        {
            Database db = new Database();
            string uuid = db.getSetting("site_id");
            SQLiteDataReader schools = db.getSchools();
            MemoryStream outputMemStream = new MemoryStream();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            // UTF8Encoding(false) writes no byte-order mark, so the decoded string does not start
            // with an invisible U+FEFF.
            xmlWriterSettings.Encoding = new UTF8Encoding(false);
            xmlWriterSettings.ConformanceLevel = ConformanceLevel.Document;
            xmlWriterSettings.Indent = true;
            using (XmlWriter xmlWriter = XmlWriter.Create(outputMemStream, xmlWriterSettings))
            {
                xmlWriter.WriteStartElement("heartbeat");
                xmlWriter.WriteElementString("site_id", uuid);
                xmlWriter.WriteElementString("date", DateTime.Now.ToString());
                xmlWriter.WriteStartElement("schools");

                while (schools.Read())
                {
                    xmlWriter.WriteStartElement("school");
                    xmlWriter.WriteElementString("school_id", schools.GetString(schools.GetOrdinal("id")));
                    xmlWriter.WriteElementString("licence_key", schools.GetString(schools.GetOrdinal("licence_key")));
                    xmlWriter.WriteEndElement();
                }
                // WriteEndDocument closes the still-open <schools> and <heartbeat> elements.
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                xmlWriter.Close();
            }
            // Closing the reader also closes the connection that getSchools opened with
            // CloseConnection.
            schools.Close();

            return Encoding.UTF8.GetString(outputMemStream.ToArray());
        }
    }
}
