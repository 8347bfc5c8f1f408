/*
 * Runs one line of query text read from standard input against a database chosen by command-line
 * arguments, and writes the outcome to standard output as a single JSON line. Arguments are parsed
 * and the connection is built before the try block, so a missing argument or a failing connection
 * build is not reported as JSON. Only errors from running the query or serializing the results
 * become an error object.
 */
namespace AlsaVex
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Text;

    using DatabaseInterface;
    using DatabaseInterface.Builders;

    using Newtonsoft.Json;

    internal class Program
    {
        private static void Main(string[] args)
        {
            var applicationArguments = ApplicationHelper.ParseApplicationArguments(args,
                new string[] { "UserID", "Password", "Server", "Database", "Driver" });

            var queryRunner = new QueryRunner(getConnection(applicationArguments));

            // Reopens standard input with an 8192-byte buffer, so ReadLine can take one long line
            // of query text.
            Console.SetIn(new StreamReader(Console.OpenStandardInput(8192), Console.InputEncoding, false, 8192));
            Console.OutputEncoding = Encoding.GetEncoding("UTF-8");
            // Only the first line is read, so the whole query or batch must arrive on a single
            // line.
            string userInput = Console.ReadLine();

            string outputJson;

            try
            {
                queryRunner.RunQuery(userInput);
                // A non-null batch result selects the nested shape, a list of row lists such as
                // {"results":[[{"id":1}],[{"id":2}]]}; otherwise rows come out flat, as in
                // {"results":[{"id":1}]}.
                if(queryRunner.BatchQueryResults != null)
                {
                    outputJson = JsonConvert.SerializeObject(
                    new Dictionary<string, List<List<Dictionary<string, object>>>>
                    {
                        ["results"] = queryRunner.BatchQueryResults
                    }).ToString();
                }
                else
                {
                    outputJson = JsonConvert.SerializeObject(
                    new Dictionary<string, List<Dictionary<string, object>>>
                    {
                        ["results"] = queryRunner.SingleQueryResults
                    }).ToString();
                }
            }
            catch(Exception e)
            {
                // The exception message becomes {"error":"..."}, so the caller always gets one
                // JSON object whether the query succeeded or failed.
                outputJson = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["error"] = e.Message
                }).ToString();
            }

            Console.WriteLine(outputJson);
        }

        private static DbConnection getConnection(Dictionary<string, string> applicationArguments)
        {
            // Driver is matched exactly and case-sensitively, so any other value, such as a
            // misspelt name, falls through to the default SqlConnectionBuilder. Every branch
            // passes the same four arguments in the same order.
            switch(applicationArguments["Driver"])
            {
                case "IBM Db2":
                    var db2Builder = new IBMDb2ConnectionBuilder();
                    db2Builder.SetConnectionDetails(applicationArguments["UserID"],
                                                    applicationArguments["Password"],
                                                    applicationArguments["Server"],
                                                    applicationArguments["Database"]);
                    return db2Builder.BuildConnection();
                case "MySQL":
                    var mySqlBuilder = new MySqlConnectionBuilder();
                    mySqlBuilder.SetConnectionDetails(applicationArguments["UserID"],
                                                      applicationArguments["Password"],
                                                      applicationArguments["Server"],
                                                      applicationArguments["Database"]);
                    return mySqlBuilder.BuildConnection();
                case "Oracle":
                    var oracleBuilder = new OracleConnectionBuilder();
                    oracleBuilder.SetConnectionDetails(applicationArguments["UserID"],
                                                       applicationArguments["Password"],
                                                       applicationArguments["Server"],
                                                       applicationArguments["Database"]);
                    return oracleBuilder.BuildConnection();
                default:
                    var sqlBuilder = new SqlConnectionBuilder();
                    sqlBuilder.SetConnectionDetails(applicationArguments["UserID"],
                                                       applicationArguments["Password"],
                                                       applicationArguments["Server"],
                                                       applicationArguments["Database"]);
                    return sqlBuilder.BuildConnection();
            }
        }
    }
}
