/*
 * Handles Symetro report requests polled from the train. acceptMessage sends an accepted status,
 * then dispatches on reporting_method. "api" goes to belmeBex, which feeds the whole message to
 * the external reporting engine. "batch_reporting_engine" runs several named reports through
 * ReportingEngine and merges their records, and any other value loads and runs a single report
 * file. Each path transforms its XML with the stylesheet in /message/xslt and posts the result
 * with Http.sendXmlReport, while failures reaching acceptMessage become an error status update.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using SYMETROReportingEngine;
using DalbeRio;
using DalbeRio.Exceptions;
using DalbeRio.Repositories;

namespace DalbeRio.Repositories.Symetro
{
    public class Message
    {
        public static string responseMessage = "";

        public static string acceptMessage(XmlDocument xmlMessage, string server, string database, string username, string password, string licence_key, bool verbose = false)
        {
            try
            {
                Console.WriteLine("Message received ok");
                
                XmlNode reportingMethod = xmlMessage.SelectSingleNode("/message/reporting_method");
                XmlNode reportId = xmlMessage.SelectSingleNode("/message/report_id");
                
                // Status and logging come before the dispatch, so a message with a report_id
                // reports accepted first even when it fails later.
                Http.statusUpdate("accepted", reportId.InnerText);
                
                Logging.notice("norvelor coms service", "Accepted message");
                // Matching is case-insensitive through ToLower, so "API" and "Api" both pick
                // belmeBex. Unknown values, including an empty reporting_method, fall to the
                // single report-file path.
                if (reportingMethod.InnerText.ToLower() == "api")
                {
                    Console.WriteLine("Running API call: {0}", xmlMessage.SelectSingleNode("/message/type").InnerText.ToLower());
                    // Only this branch returns belmeBex's value, which is an empty string, so the
                    // caller receives "" on every route.
                    return belmeBex(xmlMessage, licence_key, verbose);
                   
                } 
                else if(reportingMethod.InnerText.ToLower() == "batch_reporting_engine") {
                    reportingEngineBatchRequest(xmlMessage, server, database, username, password, licence_key, verbose);
                } 
                else
                {
                    Console.WriteLine("Running report file");
                    reportingEngine(xmlMessage, server, database,username,password, licence_key, verbose);
                    Console.WriteLine("Finished running report");
                }
                
            }
            catch (Exception e)
            {
                // Any exception from the chosen route, including SYMETROReportingException from
                // reportingEngine, ends here; it becomes an error status carrying the full
                // exception text and is logged, not rethrown.
                XmlNode reportId = xmlMessage.SelectSingleNode("/message/report_id");
                Http.statusUpdate("error", reportId.InnerText, e.ToString());
                Logging.catchException(e);
            }

            return "";
        }

       
        public static string belmeBex(XmlDocument xmlMessage, string licence_key, bool verbose = false)
        {
            XmlNode returnDocType = xmlMessage.SelectSingleNode("/message/type");
            XmlNode fileName = xmlMessage.SelectSingleNode("/message/file_name");
            XmlNode reportName = xmlMessage.SelectSingleNode("/message/report_name");
            XmlNode reportFileLocation = xmlMessage.SelectSingleNode("/message/report_file_location");
            XmlNode reportId = xmlMessage.SelectSingleNode("/message/report_id");
            XmlNode reportParams = xmlMessage.SelectSingleNode("/message/report_params");

            // The whole message XML, not just one field, is written to the engine's standard
            // input, and its output is parsed as the report document.
            XmlDocument reportDoc = NorvelorReportingDriver.run(xmlMessage.InnerXml);

            XmlDocument doc = new XmlDocument();
            XslCompiledTransform xslt = new XslCompiledTransform();
            Console.WriteLine("Applying XSLT");
            XmlNode documentBuild = xmlMessage.SelectSingleNode("/message/xslt");
            // The stylesheet arrives as text inside the message and is compiled on every call; the
            // transform writes straight into the empty doc through an XmlWriter over its
            // navigator.
            xslt.Load(XmlReader.Create(new StringReader(documentBuild.InnerText)));
            using (XmlWriter w = doc.CreateNavigator().AppendChild())
            {
                xslt.Transform(reportDoc, null, w);
                w.Close();
            }
            Logging.verboseNotice("returnDocument", doc.InnerXml, verbose);
            Http.sendXmlReport(doc, returnDocType.InnerText, licence_key, reportId.InnerText, getInboundHost(xmlMessage));

            return "";
        }

        public static void reportingEngineBatchRequest(XmlDocument xmlMessage, string server, string database, string username, string password, string licence_key, bool verbose = false)
        {
            Console.WriteLine("Running batch job");
            // Each report element needs name, tag, file_name and parameters children; a missing
            // one makes the indexer return null and InnerText throw, which aborts the batch into
            // acceptMessage's catch.
            XmlNodeList reportEntries = xmlMessage.SelectNodes("/message/reports/report");
            
            XmlNode returnDocType = xmlMessage.SelectSingleNode("/message/type");
            XmlNode reportId = xmlMessage.SelectSingleNode("/message/report_id");

            // Results collect under one response root, and each report adds a child element named
            // by its tag, or by its name when tag is empty, holding that report's Record nodes.
            // Two reports tagged pupils and staff give
            // <response><pupils>…</pupils><staff>…</staff></response>.
            string docTemplate = "<?xml version='1.0' encoding='utf-8'?><response></response>";
            XmlDocument appendableDoc = new XmlDocument();
            appendableDoc.LoadXml(docTemplate);
            XmlNode parent = appendableDoc.SelectSingleNode("response");
            foreach (XmlNode reportNode in reportEntries) {
                String name = reportNode["name"].InnerText;
                String tag = reportNode["tag"].InnerText;
                String fileName = reportNode["file_name"].InnerText;
                String reportParameters = reportNode["parameters"].InnerText;

                Console.WriteLine("Report found ====" + name);
               
                // A load failure stops the whole batch, so the reports after it are not run and
                // nothing is sent.
                if (!ReportingEngine.Load(reportFilePath(fileName), server, database, username, password))
                {
                    throw new GeneralException("Failed to add report to SYMETRO :" + ReportingEngine.ErrorMessage);
                }

                // An empty parameters string selects the Run overload without parameters;
                // otherwise the text is passed through unchanged.
                if(reportParameters == "")
                {
                    try
                    {
                        XmlNodeList runReport = ReportingEngine.Run(name, server, database, username, password).SelectNodes("/SuperStarReport/Record");
                        if (tag == "")
                        {
                            XmlNode child = appendableDoc.CreateNode("element", name, "");
                            XmlElement root = appendableDoc.DocumentElement;
                            parent.AppendChild(child);
                            // runReport[0] is null when the report has no Record nodes, so the ?.
                            // keeps this log line from throwing; the element is still added,
                            // empty.
                            Console.WriteLine("current=tag==" + runReport[0]?.Name);
                            foreach (XmlNode xe in runReport)
                            {
                                child.AppendChild(appendableDoc.ImportNode(xe, true));
                            }
                        } else
                        {
                            XmlNode child = appendableDoc.CreateNode("element", tag, "");
                            XmlElement root = appendableDoc.DocumentElement;
                            parent.AppendChild(child);
                            Console.WriteLine("current=tag==" + runReport[0]?.Name);
                            foreach (XmlNode xe in runReport)
                            {
                                child.AppendChild(appendableDoc.ImportNode(xe, true));
                            }
                        }
                    }
                    catch (NullReferenceException e)
                    {
                        // Only a NullReferenceException, such as from Run returning null, is
                        // caught per report. It sends an error status and the loop goes on with
                        // the next report, so the final document can still be sent without that
                        // report.
                        Http.statusUpdate("error", reportId.InnerText, e.ToString());
                    }
                   
                } else
                {
                    try
                    {
                        XmlNodeList runReport = ReportingEngine.Run(name, server, database, username, password, reportParameters).SelectNodes("/SuperStarReport/Record");
                        if (tag == "")
                        {
                            XmlNode child = appendableDoc.CreateNode("element", name, "");
                            XmlElement root = appendableDoc.DocumentElement;
                            parent.AppendChild(child);
                            Console.WriteLine("current=tag==" + runReport[0]?.Name);
                            foreach (XmlNode xe in runReport)
                            {
                                child.AppendChild(appendableDoc.ImportNode(xe, true));
                            }
                        }
                        else
                        {
                            XmlNode child = appendableDoc.CreateNode("element", tag, "");
                            XmlElement root = appendableDoc.DocumentElement;
                            parent.AppendChild(child);
                            Console.WriteLine("current=tag==" + runReport[0]?.Name);
                            foreach (XmlNode xe in runReport)
                            {
                                child.AppendChild(appendableDoc.ImportNode(xe, true));
                            }
                        }
                    }
                    catch (NullReferenceException e)
                    {
                        Http.statusUpdate("error", reportId.InnerText, e.ToString());

                    }

                }
            }


          
            // The XSLT is applied to the merged response once all reports have run, and one
            // document is sent for the whole batch.
            string returnDoc = returnDocType.InnerText;
            string rId = reportId.InnerText;

            XmlDocument doc = new XmlDocument();
            XslCompiledTransform xslt = new XslCompiledTransform();
            
            Console.WriteLine("Applying XSLT");
            
            XmlNode documentBuild = xmlMessage.SelectSingleNode("/message/xslt");
            xslt.Load(XmlReader.Create(new StringReader(documentBuild.InnerText)));
            using (XmlWriter w = doc.CreateNavigator().AppendChild())
            {
                xslt.Transform(appendableDoc, null, w);
                w.Close();
            }

            Logging.verboseNotice("returnDocument", doc.InnerXml, verbose);
            Http.sendXmlReport(doc, returnDoc, licence_key, rId, getInboundHost(xmlMessage));
        }

        public static void reportingEngine(XmlDocument xmlMessage,string server, string database, string username, string password, string licence_key, bool verbose = false)
        {
            XmlNode returnDocType = xmlMessage.SelectSingleNode("/message/type");
            XmlNode fileName = xmlMessage.SelectSingleNode("/message/file_name");
            XmlNode reportName = xmlMessage.SelectSingleNode("/message/report_name");
            XmlNode reportFileLocation = xmlMessage.SelectSingleNode("/message/report_file_location");
            XmlNode reportId = xmlMessage.SelectSingleNode("/message/report_id");
            XmlNode reportParams = xmlMessage.SelectSingleNode("/message/report_params");

            try
            {
                // Failures inside this try, including a missing or empty file or a path outside
                // Reports, are logged here and not rethrown; whether to go on is decided next from
                // ReportingEngine.ErrorMessage.
                string filepath = reportFilePath(fileName.InnerText);
                Console.WriteLine("Report file location:" + filepath);
              
                if (!File.Exists(filepath))
                {
                    throw new GeneralException("File doesn't exist: " + fileName.InnerText +":"+ filepath);
                }

                // The whole file is read only to check for empty content.
                if(File.ReadAllText(filepath).ToString() == "")
                {
                    throw new GeneralException("Empty report downloaded: " + fileName.InnerText + ":" + filepath);
                }
               
                if (!ReportingEngine.Load(filepath,server,database,username,password))
                {
                    throw new GeneralException("Failed to add report to SYMETRO :" + ReportingEngine.ErrorMessage);
                }
               
            }
            catch (Exception e)
            {
                Logging.catchException(e);
            }
         
            // The run goes ahead only when ReportingEngine.ErrorMessage is empty; otherwise
            // control falls to the location 2 exception at the end.
            if (ReportingEngine.ErrorMessage == "")
            {
              
                // As in the batch path, an empty report_params selects the Run overload without
                // parameters.
                if (reportParams.InnerText == "")
                {
                    Console.WriteLine("Running report without report params");
                    XmlDocument runReport = ReportingEngine.Run(reportName.InnerText, server, database, username, password);
                    
                        // A non-empty ErrorMessage after Run throws location 1 into
                        // acceptMessage's catch, so nothing is sent.
                        if (ReportingEngine.ErrorMessage != "")
                        {
                            throw new SYMETROReportingException("location 1: " + ReportingEngine.ErrorMessage + "REPORT:" + reportName.InnerText);
                    }
                   

                    //Figure out what to do with the response document
                    string returnDoc = returnDocType.InnerText;
                    string rId = reportId.InnerText;

                    //wrap and transform xml
                    XmlDocument doc = new XmlDocument();
                    XslCompiledTransform xslt = new XslCompiledTransform();
                    Console.WriteLine("Applying XSLT");
                    XmlNode documentBuild = xmlMessage.SelectSingleNode("/message/xslt");
                    xslt.Load(XmlReader.Create(new StringReader(documentBuild.InnerText)));

                    using (XmlWriter w = doc.CreateNavigator().AppendChild())
                    {
                        xslt.Transform(runReport, null, w);
                        w.Close();
                    }
                    Logging.verboseNotice("returnDocument", doc.InnerXml, verbose);
                    Http.sendXmlReport(doc, returnDoc, licence_key, rId, getInboundHost(xmlMessage));
                    // Returning here keeps the success path away from the location 2 throw at the
                    // end.
                    return;
                }
                else
                {
                    Console.WriteLine("Running report with params:" + reportParams.InnerText);
                    XmlDocument runReport = ReportingEngine.Run(reportName.InnerText, server, database, username, password, reportParams.InnerText);
                    if (ReportingEngine.ErrorMessage != "")
                    {
                        // location 3 marks a failure of the run with parameters.
                        throw new SYMETROReportingException("location 3: " + ReportingEngine.ErrorMessage + "REPORT:" + reportName.InnerText);
                    }


                    //Figure out what to do with the response document
                    string returnDoc = returnDocType.InnerText;
                    string rId = reportId.InnerText;

                    //wrap and transform xml
                    XmlDocument doc = new XmlDocument();
                    XslCompiledTransform xslt = new XslCompiledTransform();
                    Console.WriteLine("Applying XSLT");
                    XmlNode documentBuild = xmlMessage.SelectSingleNode("/message/xslt");
                    xslt.Load(XmlReader.Create(new StringReader(documentBuild.InnerText)));


                    using (XmlWriter w = doc.CreateNavigator().AppendChild())
                    {
                        xslt.Transform(runReport, null, w);
                        w.Close();
                    }

                    Logging.verboseNotice("returnDocument", doc.InnerXml, verbose);
                    Http.sendXmlReport(doc, returnDoc, licence_key, rId, getInboundHost(xmlMessage));
                        return;
                }
            }
            // Reached only when ErrorMessage was non-empty before running; the exception carries
            // the engine message and report name to acceptMessage.
            throw new SYMETROReportingException("location 2: " + ReportingEngine.ErrorMessage + "REPORT:" + reportName.InnerText);

        }

        public static string getInboundHost(XmlDocument xmlMessage)
        {
            // Returns null when the message has no inbound_host element, and Http.sendXmlReport
            // receives that null as is.
            return (xmlMessage.SelectSingleNode("/message/inbound_host") != null) ? xmlMessage.SelectSingleNode("/message/inbound_host").InnerText : null;
        }

        //Resolves a report file name to its full path and requires it to stay inside the Reports folder
        private static string reportFilePath(string fileName)
        {
            // The trailing separator makes the prefix test below accept only paths inside the
            // folder. With folder C:\App\Reports\, the name ..\x.rpt resolves to C:\App\x.rpt and
            // is rejected, and ..\ReportsOld\y resolves to C:\App\ReportsOld\y, which fails too
            // because the prefix includes the backslash.
            string reportsFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Reports\"));
            string fullPath = Path.GetFullPath(reportsFolder + fileName);
            // The comparison ignores case, as Windows paths do.
            if (!fullPath.StartsWith(reportsFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new GeneralException("Report file is outside the Reports folder: " + fileName);
            }
            return fullPath;
        }
    }
}
