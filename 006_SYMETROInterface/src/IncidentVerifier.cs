using System;
using SYMETROReportingEngine;

namespace SYMETROInterface
{
    /// <summary>
    /// Checks whether an achievement or behaviour record carrying a given ID exists by running
    /// stored reports against the database.
    /// </summary>
    public class IncidentVerifier
    {
        private string Server { get; }
        private string Database { get; }
        private string Username { get; }
        private string Password { get; }
        public IncidentVerifier(string server, string database, string username, string password)
        {
            this.Server = server;
            this.Database = database;
            this.Username = username;
            this.Password = password;
        }

        /// <summary>
        /// Checks if an incident exists in SYMETRO
        /// </summary>
        /// <param name="norvelorId">The Norvelor ID.</param>
        /// <param name="type">The type of incident (e.g. behaviour).</param>
        /// <param name="maximumStoredMisId">The maximum achievement/behaviour ID that was present when the
        /// incident was created/updated. This is needed as our database is append-only, and just marks records as
        /// "Active"/"Inactive".</param>
        /// <returns>True if the incident exists, otherwise False.</returns>
        /// <exception cref="Exception">If the incident type is not recognised.</exception>
        public bool DoesIncidentExist(string norvelorId, string type, int maximumStoredMisId)
        {
            {
                // Type matching is exact and case-sensitive; any other value throws.
                switch (type)
                {
                    case "achievement":
                        return VerifyAchievementExistence(norvelorId, maximumStoredMisId);
                    case "behaviour":
                        return VerifyBehaviourExistence(norvelorId, maximumStoredMisId);
                    default:
                        throw new Exception("Incident type does not exist.");
                }
            }
        }

        /// <summary>
        /// The report matches records whose description contains the ID and whose record ID is
        /// greater than maximumAchievementId, so only records added after that point count.
        /// </summary>
        private bool VerifyAchievementExistence(string norvelorId, int maximumAchievementId)
        {
            string reportName = "NORVELOR_VERIFY_ACHIEVEMENTS_V1";
            // The ID is inserted into the XML unescaped, so characters such as "<" or "&" in it
            // change the parameter document.
            string reportParams = "<ReportParameters><Parameter id=\\\"soFTNuGKgKeN69BVp2Acow==\\\" subreportfilter=\\\"True\\\"><Name>Description" +
                                  "</Name><Type>String</Type><PromptText>descriptioncontains</PromptText><Values><String>" + norvelorId + "</String></Values>" +
                                  "</Parameter>" +
                                  "<Parameter id=\\\"ZpvER1hLmR/6/xW/HaWtRg==\\\" subreportfilter=\\\"True\\\"><Name>ID</Name>" +
                                  "<Type>Integer</Type><PromptText>idgreaterthan</PromptText>" +
                                  "<Values><Integer>" + maximumAchievementId + "</Integer></Values>" +
                                  "</Parameter></ReportParameters>";
            var reportDefinitionFile = GenerateReportPath(reportName);
            return VerifyExistence(reportName, reportDefinitionFile, reportParams);
        }

        private bool VerifyBehaviourExistence(string norvelorId, int maximumBehaviourId)
        {
            string reportName = "NORVELOR_VERIFY_BEHAVIOURS_V1";
            string reportParams = "<ReportParameters><Parameter id=\\\"6jp8YRaWXpTVbhf8HoclwA==\\\" subreportfilter=\\\"True\\\"><Name>Description" +
                                  "</Name><Type>String</Type><PromptText>descriptioncontains</PromptText><Values><String>" + norvelorId + "</String></Values>" +
                                  "</Parameter>" +
                                  "<Parameter id=\\\"8LwT6npAioa9R10nWBvFFA==\\\" subreportfilter=\\\"True\\\"><Name>ID</Name>" +
                                  "<Type>Integer</Type><PromptText>idgreaterthan</PromptText>" +
                                  "<Values><Integer>" + maximumBehaviourId + "</Integer></Values>" +
                                  "</Parameter></ReportParameters>";
            var reportDefinitionFile = GenerateReportPath(reportName);
            return VerifyExistence(reportName, reportDefinitionFile, reportParams);
        }

        /// <summary>
        /// Runs a report to find out if a report exists
        /// </summary>
        /// <param name="reportName">The report name.</param>
        /// <param name="reportDefinitionFile">The path to the report definition, loaded if the report is missing.</param>
        /// <param name="reportParams">The parameters to execute the report with.</param>
        private bool VerifyExistence(string reportName, string reportDefinitionFile, string reportParams)
        {
            var result = ReportingEngine.Run(reportName, this.Server, this.Database, this.Username, this.Password, reportParams);

            // Load report if it doesn't already exist.
            if (result == null)
            {
                ReportingEngine.Load(reportDefinitionFile, this.Server, this.Database, this.Username, this.Password);
                result = ReportingEngine.Run(reportName, this.Server, this.Database, this.Username, this.Password, reportParams);
            }

            // The engine reports failures through ErrorMessage instead of throwing, so anything
            // other than an empty string is raised as an exception.
            if (ReportingEngine.ErrorMessage != "")
            {
                throw new Exception(ReportingEngine.ErrorMessage);
            }

            // Existence means the result holds at least one record with an id element.
            return result.SelectSingleNode("/SuperStarReport/Record/id") != null;
        }

        /// <summary>
        /// Generates path to the Report Definition
        /// </summary>
        /// <param name="reportName">The report name.</param>
        private string GenerateReportPath(string reportName)
        {
            // BaseDirectory ends with a separator, so the Reports folder sits directly beside the
            // application.
            return $"{AppDomain.CurrentDomain.BaseDirectory}Reports\\{reportName}.RptDef";
        }
    }
}
