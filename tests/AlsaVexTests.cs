using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DatabaseInterface;
using DatabaseInterface.Builders;
using DatabaseInterface.Exceptions;
using IBM.Data.DB2;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using Xunit;

namespace Tests
{
    /// <summary>The query runner (A1-A4) as it is started, and the rules of 004 under it.</summary>
    public class AlsaVexTests
    {
        /// <summary>
        /// Only the driver varies between runs; every other argument comes from
        /// TestData.MySqlArguments, and the caller picks the part of the returned tuple it checks.
        /// </summary>
        private static (int code, string output, string error) RunQuery(string driver, string query) =>
            TestData.Run("AlsaVex.exe", TestData.MySqlArguments(driver), query);

        [Fact]
        public void OneQueryOnMySqlReplacesTypographicCharacters()
        {
            // Curly quotes become straight double quotes and the ellipsis three dots, which JSON
            // then escapes as \"; one statement gives a flat results list of row objects.
            Assert.Equal("{\"results\":[{\"a\":1,\"b\":\"\\\"x\\\"...\"}]}", RunQuery("MySQL", "SELECT 1 AS a, '“x”…' AS b").output);
        }

        [Fact]
        public void SeveralStatementsGiveOneListPerStatement()
        {
            // Two statements give a list of lists, one per statement in order, and the second
            // holds both union rows.
            Assert.Equal("{\"results\":[[{\"a\":1}],[{\"b\":2},{\"b\":3}]]}",
                RunQuery("MySQL", "SELECT 1 AS a; SELECT 2 AS b UNION SELECT 3").output);
        }

        [Theory]
        [InlineData("IBM Db2")]
        [InlineData("Oracle")]
        public void Db2AndOracleRunThroughTheirClients(string driver)
        {
            // Both drivers get the same MySQL arguments and must give the same one-row document.
            Assert.Equal("{\"results\":[{\"a\":\"db2\"}]}", RunQuery(driver, "SELECT 'db2' AS a").output);
        }

        [Fact]
        public void AnyOtherDriverGoesToSqlServer()
        {
            // Only the start of the output is checked, because the error text comes from the
            // client; with MySQL arguments an error document, not results, is expected.
            var output = RunQuery("MSSQL", "SELECT 1").output;
            Assert.StartsWith("{\"error\":", output);
        }

        [Fact]
        public void BadSqlGivesAnErrorDocument()
        {
            // A syntax error does not end the run; the server's message is carried in the printed
            // output.
            Assert.Contains("SQL syntax", RunQuery("MySQL", "SELEC 1").output);
        }

        [Fact]
        public void AMissingArgumentStops()
        {
            // Take(4) drops every argument after the fourth, so the driver argument is missing;
            // the run must then end with a nonzero code, a message on standard error and nothing
            // on standard output.
            var run = TestData.Run("AlsaVex.exe", TestData.MySqlArguments("MySQL").Take(4).ToArray(), "SELECT 1");
            Assert.NotEqual(0, run.code);
            Assert.Contains("Must provide Driver argument.", run.error);
            Assert.Equal("", run.output);
        }

        private static Dictionary<string, string> Parse(params string[] arguments)
        {
            // The assembly is loaded by name, and the method is chosen by its two string-array
            // parameters: the arguments and the names that are required.
            var helper = Assembly.Load("AlsaVex").GetType("AlsaVex.ApplicationHelper");
            try
            {
                return (Dictionary<string, string>) helper.GetMethod("ParseApplicationArguments", new[] { typeof(string[]), typeof(string[]) })
                    .Invoke(null, new object[] { arguments, new[] { "UserID", "Password" } });
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets tests check the parser's own exception type
                // and message rather than TargetInvocationException.
                throw e.InnerException;
            }
        }

        [Fact]
        public void ArgumentsSplitAtTheFirstEqualsAndLoseTheirDashes()
        {
            // "--User-ID=u" gives key UserID, so every dash is dropped, even inside the name;
            // "--Password=a=b" splits at the first '=' only, leaving the value a=b.
            var parsed = Parse("--User-ID=u", "--Password=a=b");
            Assert.Equal("u", parsed["UserID"]);
            Assert.Equal("a=b", parsed["Password"]);
            // A required name that is absent throws a plain Exception whose message names it.
            Assert.Equal("Must provide Password argument.", Assert.Throws<Exception>(() => Parse("--UserID=u")).Message);
        }

        private static QueryRunner RunOnMySql(string query)
        {
            // The runner gets a connection to the test database, runs one query and is returned so
            // the test can read its result properties.
            var runner = new QueryRunner(new MySqlConnectionBuilder(TestData.MySqlUser, TestData.MySqlPassword, "127.0.0.1", TestData.MySqlDatabase).BuildConnection());
            runner.RunQuery(query);
            return runner;
        }

        [Fact]
        public void QueryRunnerKeepsSingleAndBatchShapes()
        {
            // A single statement leaves BatchQueryResults null; values go through Convert.ToInt64
            // because the test does not fix the provider's integer type.
            var single = RunOnMySql("SELECT 1 AS a UNION SELECT 2");
            Assert.Null(single.BatchQueryResults);
            Assert.Equal(new object[] { 1L, 2L }, single.SingleQueryResults.Select(r => Convert.ToInt64(r["a"])).Cast<object>());
            // The same runner is reused, so RunQuery can be called again, and a repeated column
            // name gives one entry.
            single.RunQuery("SELECT 1 AS id, 2 AS id");   // the connection was closed; the first of two names is kept
            Assert.Equal(1L, Convert.ToInt64(single.SingleQueryResults.Single()["id"]));

            // The first statement returns no rows but still takes a slot, so the count is 2;
            // SingleQueryResults then holds the second statement's rows.
            var batch = RunOnMySql("SELECT 1 AS a FROM DUAL WHERE 1 = 0; SELECT 'x' AS b");
            Assert.Equal(2, batch.BatchQueryResults.Count);
            Assert.Empty(batch.BatchQueryResults[0]);
            Assert.Equal("x", batch.SingleQueryResults[0]["b"]);
        }

        [Fact]
        public void QueryRunnerReplacesEveryTypographicCharacter()
        {
            // Fourteen characters in, sixteen out: the three dashes become "-", the double low
            // line "_", the single quotes "'" except the low-9 quote, which becomes ",", the three
            // double quotes "\"", the ellipsis "...", the prime "'" and the double prime "\"".
            var row = RunOnMySql("SELECT '–—―‗‘’‚‛“”„…′″' AS t, NULL AS n, 5 AS i").SingleQueryResults[0];
            Assert.Equal("---_'','\"\"\"...'\"", row["t"]);
            // NULL is kept as DBNull.Value and the integer is left as a number; only strings are
            // rewritten.
            Assert.Equal(DBNull.Value, row["n"]);
            Assert.Equal(5, Convert.ToInt32(row["i"]));
        }

        [Fact]
        public void EachBuilderPutsTheDetailsInItsProvidersKeys()
        {
            // Each builder exposes its provider's own string builder, so the cast shows which
            // provider it targets.
            var mySql = (MySqlConnectionStringBuilder) new MySqlConnectionBuilder("u", "p", "h", "d").ConnectionStringBuilder;
            Assert.Equal(new[] { "u", "p", "h", "d" }, new[] { mySql.UserID, mySql.Password, mySql.Server, mySql.Database });
            var db2 = (DB2ConnectionStringBuilder) new IBMDb2ConnectionBuilder("u", "p", "h", "d").ConnectionStringBuilder;
            Assert.Equal(new[] { "u", "p", "h", "d" }, new[] { db2.UserID, db2.Password, db2.Server, db2.Database });
            var oracle = (OracleConnectionStringBuilder) new OracleConnectionBuilder("u", "p", "h", "d").ConnectionStringBuilder;
            // Oracle has no database key: host and database join into DataSource as "h/d".
            Assert.Equal(new[] { "u", "p", "h/d" }, new[] { oracle.UserID, oracle.Password, oracle.DataSource });
            var sql = (SqlConnectionStringBuilder) new SqlConnectionBuilder("u", "p", "h", "d").ConnectionStringBuilder;
            // SQL Server puts the host in DataSource and the database in InitialCatalog.
            Assert.Equal(new[] { "u", "p", "h", "d" }, new[] { sql.UserID, sql.Password, sql.DataSource, sql.InitialCatalog });
        }

        [Fact]
        public void ConnectionChecksPassOrThrowSqlConnectionException()
        {
            // The Oracle builder is given the MySQL details and still reports a valid connection.
            Assert.True(new MySqlConnectionBuilder(TestData.MySqlUser, TestData.MySqlPassword, "127.0.0.1", TestData.MySqlDatabase).IsConnectionValid());
            Assert.True(new OracleConnectionBuilder(TestData.MySqlUser, TestData.MySqlPassword, "127.0.0.1", TestData.MySqlDatabase).IsConnectionValid());
            // A failed check throws SqlConnectionException rather than returning false.
            Assert.Throws<SqlConnectionException>(() => new IBMDb2ConnectionBuilder(TestData.MySqlUser, "wrong", "127.0.0.1", TestData.MySqlDatabase).IsConnectionValid());
        }
    }
}
