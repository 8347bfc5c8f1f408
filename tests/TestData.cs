/*
 * Gives the tests shared fixtures: connection values read from environment variables, data files
 * copied from the output folder, a runner that starts an output-folder program under Mono and
 * captures its streams, and raw SQL against the same SQLite database the library opens through its
 * context factory. ResetDatabase has to run before Sql or SetSetting seed rows, because it creates
 * the tables those statements use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Data.SQLite;
using ApplicationDatabaseLibrary.Factories;

namespace Tests
{
    /// <summary>
    /// Shared test helpers: the programs in the output folder, the local MariaDB and the SQLite
    /// database file that 002 and 008 share.
    /// </summary>
    public static class TestData
    {
        /// <summary>
        /// Each read checks the environment again, so a variable set mid-run takes effect; when a
        /// variable is unset, the built-in value is used.
        /// </summary>
        public static string MySqlUser => Environment.GetEnvironmentVariable("TEST_MYSQL_USER") ?? "norvelor";
        public static string MySqlPassword => Environment.GetEnvironmentVariable("TEST_MYSQL_PASSWORD") ?? "norvelor";
        public static string MySqlDatabase => Environment.GetEnvironmentVariable("TEST_MYSQL_DATABASE") ?? "norvelor_test";

        /// <summary>The online service stand-in's data folder.</summary>
        public static string Online => Environment.GetEnvironmentVariable("NORVELOR_STANDIN_DATA") ?? "/tmp/norvelor-online";

        /// <summary>A fresh copy of data/&lt;name&gt;.xml as SYMETRO_STORE/school.xml; returns its path.</summary>
        public static string PutStore(string name)
        {
            // There is one folder per store name, reused across calls, and the copy overwrites any
            // earlier school.xml, so each call gives a fresh file.
            var folder = Path.Combine(Path.GetTempPath(), "symetro-store-" + name);
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name + ".xml"), Path.Combine(folder, "school.xml"), true);
            // The variable is set on this process, so programs started later through Run inherit
            // it, because ProcessStartInfo copies the current environment.
            Environment.SetEnvironmentVariable("SYMETRO_STORE", folder);
            return Path.Combine(folder, "school.xml");
        }

        /// <summary>Copies the report definitions of data/Reports into the given folder.</summary>
        public static void PutReports(string folder)
        {
            Directory.CreateDirectory(folder);
            // Only top-level files are copied, overwriting files of the same name; subfolders are
            // skipped.
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Reports")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Builds the connection options a program expects; for example, MySqlArguments("x") ends
        /// with "--Driver=x".
        /// </summary>
        public static string[] MySqlArguments(string driver) => new[]
        {
            "--UserID=" + MySqlUser, "--Password=" + MySqlPassword, "--Server=127.0.0.1",
            "--Database=" + MySqlDatabase, "--Driver=" + driver
        };

        /// <summary>Runs a program of the output folder under Mono; returns exit code, stdout, stderr.</summary>
        public static (int code, string output, string error) Run(string exe, string[] arguments, string input)
        {
            var start = new ProcessStartInfo("mono")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false
            };
            // Mono takes the program path first, then each argument wrapped in double quotes so
            // that spaces survive.
            start.Arguments = "\"" + Path.Combine(start.WorkingDirectory, exe) + "\"";
            foreach (var argument in arguments) start.Arguments += " \"" + argument + "\"";
            // MONO_IOMAP=all makes Mono match file paths case-insensitively and accept backslash
            // separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                // Closing stdin after the single line lets a program that reads to the end of its
                // input finish.
                process.StandardInput.WriteLine(input);
                process.StandardInput.Close();
                // Stderr is drained in the background while stdout is read, so neither pipe can
                // fill up and stall the child.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The output loses a leading byte-order mark and surrounding line breaks; the
                // error text is returned unchanged.
                return (process.ExitCode, output.Trim('\uFEFF', '\r', '\n'), error.Result);
            }
        }

        /// <summary>Empties the SQLite database file, making the tables the way 008 does.</summary>
        public static void ResetDatabase()
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Norvelor");
            // IF NOT EXISTS together with the DELETEs makes the reset repeatable: the tables are
            // kept and only their rows are removed.
            Sql("CREATE TABLE IF NOT EXISTS schools(id VARCHAR NOT NULL, licence_key VARCHAR NOT NULL, server VARCHAR, database VARCHAR NOT NULL, name VARCHAR NOT NULL, la_code VARCHAR NOT NULL, establishment_number VARCHAR NOT NULL, phase_of_education VARCHAR NOT NULL, created_at DATETIME DEFAULT CURRENT_TIMESTAMP);" +
                "CREATE TABLE IF NOT EXISTS settings (type VARCHAR NOT NULL, value VARCHAR, created_at DATETIME DEFAULT CURRENT_TIMESTAMP);" +
                "DELETE FROM schools; DELETE FROM settings;");
        }

        public static void Sql(string sql, params object[] values)
        {
            using (var connection = new SQLiteConnection(new NorvelorContextFactory().ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        public static void SetSetting(string type, string value) =>
            Sql("DELETE FROM settings WHERE type = @p0; INSERT INTO settings (type, value) VALUES (@p0, @p1);", type, value);
    }
}
