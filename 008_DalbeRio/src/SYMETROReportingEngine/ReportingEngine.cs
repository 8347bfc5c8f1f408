using System;
using System.IO;
using System.Xml;
using SYMETRO.Entities;
using SYMETRO.Reporting;

namespace SYMETROReportingEngine
{
    /// <summary>
    /// Loads report definitions into SYMETRO and runs them through the host's report runner, logging
    /// in with the credentials of each call. Failures do not throw: they leave their text in
    /// ErrorMessage, which every call first empties.
    /// </summary>
    public static class ReportingEngine
    {
        public static string ErrorMessage { get; private set; } = "";

        /// <summary>
        /// Imports the report definition file into the database; false (with ErrorMessage) when the
        /// login fails or the file cannot be read or imported.
        /// </summary>
        public static bool Load(string reportDefinitionFile, string server, string database, string username, string password)
        {
            ErrorMessage = "";
            try
            {
                if (!LogIn(server, database, username, password))
                {
                    return false;
                }

                ReportRunner.Import(File.ReadAllText(reportDefinitionFile));
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return false;
            }
        }

        public static XmlDocument Run(string reportName, string server, string database, string username, string password)
        {
            return Run(reportName, server, database, username, password, "");
        }

        /// <summary>
        /// Runs a loaded report; null (with ErrorMessage) when the login fails, no report has the
        /// name or the run fails. The parameters may be written as they stand inside a quoted
        /// command-line argument (each quote as \"), the way the callers pass them; they are read
        /// back as the command line would read them.
        /// </summary>
        public static XmlDocument Run(string reportName, string server, string database, string username, string password, string reportParameters)
        {
            ErrorMessage = "";
            try
            {
                if (!LogIn(server, database, username, password))
                {
                    return null;
                }

                XmlDocument result = ReportRunner.Run(reportName, (reportParameters ?? "").Replace("\\\"", "\""));
                if (result == null)
                {
                    ErrorMessage = "Report not found: " + reportName;
                }
                return result;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return null;
            }
        }

        private static bool LogIn(string server, string database, string username, string password)
        {
            if (!Cache.Login(server, database, username, password))
            {
                ErrorMessage = "Login to SYMETRO failed for " + username + " on " + database;
                return false;
            }
            return true;
        }
    }
}
