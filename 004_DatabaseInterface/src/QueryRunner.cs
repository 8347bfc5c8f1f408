/*
 * Runs a SQL query on a caller-supplied connection and keeps every row in memory as a list of
 * column-name-to-value dictionaries. RunQuery opens the connection, reads the results through
 * ProcessResults, then closes it. Every string value is passed through sanitizeValue, which maps
 * typographic punctuation to plain ASCII.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
namespace DatabaseInterface {
    public class QueryRunner {

        /// <summary>
        /// This must be set, and closed, before RunQuery; the parameterless constructor leaves it
        /// null.
        /// </summary>
        public DbConnection DbConnection { get; set; }
        /// <summary>
        /// After a run this holds the last result set read.
        /// </summary>
        public List<Dictionary<String, object>> SingleQueryResults { get; set; }
        /// <summary>
        /// This is only assigned when a query returns two or more result sets. A later single-set
        /// run leaves the old value in place.
        /// </summary>
        public List<List<Dictionary<String, object>>> BatchQueryResults { get; set; }

        public QueryRunner(DbConnection dbConnection) {
            this.DbConnection = dbConnection;
        }

        public QueryRunner() {
        }


        /// <summary>
        /// Opens the connection itself, so a connection that is already open makes Open throw. The
        /// reader, command and connection are closed once this returns.
        /// </summary>
        public void RunQuery(String query) {
            DbConnection.Open();
            try {
                using (var command = DbConnection.CreateCommand()) {
                    command.CommandText = query;
                    using (var reader = command.ExecuteReader()) {
                        ProcessResults(reader);
                    }
                }
            } finally {
                // The finally closes the connection even when the command or reader throws.
                DbConnection.Close();
            }
        }

        private void ProcessResults(DbDataReader dbDataReader) {
            // Each entry is one result set, in the order the reader returns them.
            List<List<Dictionary<string, object>>> batchResults = new List<List<Dictionary<string, object>>>();
            do {
                // Names are read again for each result set, because each set can have different
                // columns. A set with no columns yields an empty name list.
                List<String> columnNames = Enumerable.Range(0, dbDataReader.FieldCount).Select(dbDataReader.GetName).ToList();
                var singleResult = new List<Dictionary<string, object>>();
                while (dbDataReader.Read()) {
                    // A database NULL arrives as DBNull.Value, which sanitizeValue passes through
                    // unchanged.
                    var values = new Object[dbDataReader.FieldCount];
                    dbDataReader.GetValues(values);
                    // Of two columns with the same name (e.g. two "id" from a join) the first is
                    // kept.
                    var kvp = columnNames.Zip(values, (k, v) => new { Key = k, Value = sanitizeValue(v) })
                    .GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.First().Value);

                    singleResult.Add(kvp);
                }
                // A statement returning no rows still adds an empty list, so SingleQueryResults
                // becomes empty rather than null.
                batchResults.Add(singleResult);
                SingleQueryResults = singleResult;
            } while (dbDataReader.NextResult());

            // If theres only one set of results treat it as a single resultset query
            if (batchResults.Count > 1) {
                // The last element here is the same list object as SingleQueryResults.
                BatchQueryResults = batchResults;
            }
        }
        /// <summary>
        /// Only string values are changed; everything else is returned as is. Each character is
        /// checked and replaced on its own, so "‘a’ – b…" becomes "'a' - b...".
        /// </summary>
        private object sanitizeValue(Object value)
        {
            if (value is String)
            {
                var stringVal = value.ToString();
                if (stringVal.IndexOf('–') > -1) { // EN DASH
                    stringVal = stringVal.Replace('–', '-');
                }
                if (stringVal.IndexOf('—') > -1)
                { // EM DASH
                    stringVal = stringVal.Replace('—', '-');
                }
                if (stringVal.IndexOf('―') > -1)
                { // HORIZONTAL BAR
                    stringVal = stringVal.Replace('―', '-');
                }
                if (stringVal.IndexOf('‗') > -1)
                { //DOUBLE_LOW LINE
                    stringVal = stringVal.Replace('‗', '_');
                }
                if (stringVal.IndexOf('‘') > -1)
                { // SIMPLE TICK 
                    stringVal = stringVal.Replace('‘', '\'');
                }
                if (stringVal.IndexOf('’') > -1)
                { // APOSTROPHE QUOTE TICK
                    stringVal = stringVal.Replace('’', '\'');
                }
                if (stringVal.IndexOf('‚') > -1)
                { // SIMPLE BASE COMMA 
                    stringVal = stringVal.Replace('‚', ',');
                }
                if (stringVal.IndexOf('‛') > -1)
                { // APOSTROPHE QUOTE REVERSED TICK
                    stringVal = stringVal.Replace('‛', '\'');
                }
                if (stringVal.IndexOf('“') > -1)
                { // BEGIN DOUBLE QUOTE
                    stringVal = stringVal.Replace('“', '"');
                }
                if (stringVal.IndexOf('”') > -1)
                { // END DOUBLE QUOTE
                    stringVal = stringVal.Replace('”', '"');
                }
                if (stringVal.IndexOf('„') > -1)
                { // DOUBLE BASE QUOTE
                    stringVal = stringVal.Replace('„', '"');
                }
                if (stringVal.IndexOf('…') > -1)
                { // HORIZONTAL ELLIPSIS
                    // This is the only replacement that adds characters, so the string's length
                    // can grow by two per ellipsis.
                    stringVal = stringVal.Replace("…", "...");
                }
                if (stringVal.IndexOf('′') > -1)
                { // PRIME
                    stringVal = stringVal.Replace('′', '\'');
                }
                if (stringVal.IndexOf('″') > -1)
                { // DOUBLE PRIME
                    stringVal = stringVal.Replace('″', '"');
                }
                return stringVal;
            }
            return value;
        }
    }
}
