/*
 * Runs an SQL request carried in a polled XML message and posts the outcome back as JSON.
 * acceptMessage reads the report id, query, return target and database credentials from /message,
 * and looks up the database driver setting for the school behind the licence key. It then runs
 * each query through alsaVex, which starts the external engine through NorvelorDatabaseDriver.
 * Success and failure both end with Http.sendJsonReport, and failure also sends an error status
 * update.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using DalbeRio.Exceptions;
using DalbeRio.Repositories;


namespace DalbeRio.Repositories.Generic
{
    public class Message
    {
        public static string responseMessage = "";

        public static string acceptMessage(XmlDocument xmlMessage, string server, string database, string licenceKey, bool verbose = false)
        {
            
            // responseMessage is static and shared by all calls; it is reset to an empty string at
            // the start of each message.
            responseMessage = "";
           
            Console.WriteLine("Message received ok");
            XmlNode report_id = xmlMessage.SelectSingleNode("/message/report_id");

            // Only the presence of an is_writeback element counts and its text is ignored, so
            // <is_writeback>false</is_writeback> still gives true.
            bool is_writeback = (xmlMessage.SelectSingleNode("/message/is_writeback") != null) ? true : false;
            XmlNode report_query = xmlMessage.SelectSingleNode("/message/report_query");
            XmlNode return_doc = xmlMessage.SelectSingleNode("/message/mis");
            XmlNode database_username = xmlMessage.SelectSingleNode("/message/database_username");
            XmlNode database_password = xmlMessage.SelectSingleNode("/message/database_password");

            string returnDoc = "";

            try
            {
                Database db = new Database();
                string schoolId = db.getSchoolIdByLicence(licenceKey);
                string driver = db.getSetting(schoolId + "_db_driver");
                //Http Component
       
                Http.statusUpdate("accepted", report_id.InnerText);
  
                Logging.notice("norvelor coms service", "Accepted message");

                // A query wrapped in braces is read as a JSON object of named queries:
                // {"a":"SELECT 1","b":"SELECT 2"} runs two engine calls and yields
                // {"results":{"a":...,"b":...}}. Any other text goes to the engine as one query.
                if (report_query.InnerText.StartsWith("{") && report_query.InnerText.EndsWith("}"))
                {
                    JObject request_object = JObject.Parse(report_query.InnerText);
                    Dictionary<string, JToken> results = new Dictionary<string, JToken>();
                    foreach (KeyValuePair<string, JToken> query in request_object)
                    {
                        string name = query.Key;
                        string q = query.Value.ToString();
                        string response = alsaVex(server, database, database_username.InnerText, database_password.InnerText, q, driver);
                        JObject jResponse = JObject.Parse(response);
                        // An error key in any engine reply aborts the whole batch through the
                        // catch below, so no partial results are sent.
                        if(jResponse.GetValue("error") != null)
                        {
                            throw new Exception(jResponse.GetValue("error").ToString());
                        }
                        results.Add(name, jResponse.GetValue("results"));
                        
                    }
                    returnDoc = JsonConvert.SerializeObject(new Dictionary<string, Dictionary<string, JToken>> { { "results", results } }).ToString();
                } else
                {
                    returnDoc = alsaVex(server, database, database_username.InnerText, database_password.InnerText, report_query.InnerText, driver);
                }

                Logging.verboseNotice("returnDocument", returnDoc, verbose);


                Http.sendJsonReport(returnDoc, return_doc.InnerText, licenceKey, report_id.InnerText, getInboundHost(xmlMessage), is_writeback);
                // Both paths return an empty string; the outcome travels only through the HTTP
                // calls.
                return "";
                
            }
            catch (Exception e)
            {
                // The null-conditional reads let the error report go out even when report_id or
                // mis was missing, which is one way this catch is reached; the error text is the
                // full exception string.
                Http.sendJsonReport(JsonConvert.SerializeObject(new Dictionary<string, string> { { "error", e.ToString() } }).ToString(), return_doc?.InnerText, licenceKey, report_id?.InnerText, getInboundHost(xmlMessage), is_writeback);
                Http.statusUpdate("error", report_id?.InnerText, e.ToString());
                Logging.catchException(e);

                return "";
            }

        }

        private static string alsaVex(string server, string database, string username, string password, string query, string driver)
        {
            //We really want to run a child process in order to allow us to gracefull kill that process when we want but still
            //enclose the db connection in a secure manner
            NorvelorDatabaseDriver driverController = new NorvelorDatabaseDriver(server, database, username, password, driver);
            return driverController.Run(query);
        }

        public static string getInboundHost(XmlDocument xmlMessage)
        {
            return (xmlMessage.SelectSingleNode("/message/inbound_host") != null) ? xmlMessage.SelectSingleNode("/message/inbound_host").InnerText : null;
        }
    }
}
