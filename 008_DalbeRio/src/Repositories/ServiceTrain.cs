/*
 * Polls a remote train endpoint for work for one site and hands each XML message to the Symetro or
 * the Generic handler. boot stores the site, key and verbose flag in static fields, polls once
 * immediately, then starts a 30-second timer whose ticks call poll. poll lets one send run at a
 * time through the shared lock. A send that handled a message polls again straight away, so queued
 * work drains without waiting for the next tick.
 */
using System;
using System.Collections.Specialized;
using System.ServiceProcess;
using System.Timers;
using System.Xml;
using System.Xml.Xsl;
using SYMETROReportingEngine;
using DalbeRio.Exceptions;
using DalbeRio;
using System.Collections.Generic;
using DalbeRio.Repositories.Symetro;
using DalbeRio.Repositories.Generic;

namespace DalbeRio.Repositories
{
    public class ServiceTrain
    {
        static System.Timers.Timer aTimer;
        /// <summary>
        /// Form body sent with every poll; it holds only site_key.
        /// </summary>
        static NameValueCollection payload;

        static string stSite;
        static string stSiteKey;
        static bool stVerbose;
        static readonly object sending = new object();


        public void boot(string site, string siteKey,bool verbose)
        {
            stSite = site;
            stSiteKey = siteKey;
            stVerbose = verbose;

            Console.WriteLine("Starting Norvelor Service Train");

            payload = new NameValueCollection();
            payload.Set("site_key", stSiteKey);


            poll();

            // A restart boots the train again; the timer of the earlier boot stops polling.
            aTimer?.Dispose();
            // Elapsed is raised on thread-pool threads, so ticks can overlap each other when a
            // send runs longer than 30 seconds; the lock in poll skips such ticks.
            aTimer = new System.Timers.Timer(30000);
            aTimer.Elapsed += poll;
            aTimer.Enabled = true;
        }

        private void send()
        {
            Logging.verboseNotice("service_train", "Sending poll to https://train.service.example/v1.0/sites/" + stSite, stVerbose);
            Http.Response response = Http.Post("https://train.service.example/v1.0/sites/" + stSite, payload);

            // A body of exactly "ok" means no work; anything else is treated as an XML message.
            if (response.body() != "ok")
            {

                Logging.verboseNotice("service_train", "Message from poll:" + response.body(), stVerbose);
                try
                {
                    XmlDocument xmlMessage = new XmlDocument();
                    xmlMessage.LoadXml(response.body());
                    try
                    {
                        XmlNode message_type = xmlMessage.SelectSingleNode("/message/type");
                        XmlNode school_id = xmlMessage.SelectSingleNode("/message/school_id");
                        XmlNode report_id = xmlMessage.SelectSingleNode("/message/report_id");
                        XmlNode mis = xmlMessage.SelectSingleNode("/message/mis");


                        //Fetching school config stuff

                        Database D = new Database();
                        Dictionary<string, string> configDetails = D.getSchoolConfigDetails(school_id.InnerText);
                        string responseD;
                        // The mis element picks the route: without it the message goes to the
                        // Symetro handler with credentials taken from the message, and with it to
                        // the Generic SQL handler. configDetails must hold server, database and
                        // licence_key, or the indexer throws into the inner catch.
                        if (mis == null) // Symetro specific process
                        {

                            XmlNode symetro_username = xmlMessage.SelectSingleNode("/message/symetro_username");
                            XmlNode symetro_password = xmlMessage.SelectSingleNode("/message/symetro_password");

                            Symetro.Message.responseMessage = "";        //Blanks out the error message from last message sent
                            responseD = Symetro.Message.acceptMessage(xmlMessage, configDetails["server"], configDetails["database"], symetro_username.InnerText, symetro_password.InnerText, configDetails["licence_key"], stVerbose);
                        }
                        else // Generic SQL request
                        {
                            responseD = Generic.Message.acceptMessage(xmlMessage, configDetails["server"], configDetails["database"], configDetails["licence_key"], stVerbose);
                        }

                        xmlMessage = null;


                        Logging.verboseNotice("service_train", "Return message:" + responseD, stVerbose);
                        // Polling again right after a handled message fetches the next one; this
                        // runs on the thread that already holds the lock, and Monitor is
                        // reentrant, so TryEnter succeeds here instead of skipping.
                        poll();
                    }
                    catch (Exception e)
                    {
                        Logging.catchException(e);
                        Console.WriteLine(e.ToString());
                        xmlMessage = null;
                    }
                }
                catch (Exception e)
                {

                    // Reached when LoadXml rejects the body; errors after parsing stop at the
                    // inner catch.
                    Logging.catchException(e);
                    Console.WriteLine("No xml provided");
                }

            }

        }

      
        public void poll(Object source, ElapsedEventArgs e)
        {          
            poll();
        }

        public void poll()
        {
            // One send at a time: a tick that comes while a send is still running is skipped.
            if (!System.Threading.Monitor.TryEnter(sending))
            {
                return;
            }
            try
            {
                send();
            }
            finally
            {
                System.Threading.Monitor.Exit(sending);
            }
        }
    }
}
