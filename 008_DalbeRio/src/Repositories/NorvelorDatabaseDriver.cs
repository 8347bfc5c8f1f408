using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Xsl;
using DalbeRio.Exceptions;

namespace DalbeRio.Repositories
{
    //This repo is created to facility the calling of the AlsaVex,
    //Moved here so that all the arguements required for calling the extern database engine are in the same place
    public class NorvelorDatabaseDriver
    {
        private string Server;
        private string Database;
        private string Username;
        private string Password;
        private string Driver;

        /// <summary>
        /// Class constructor and set vars
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="driver"></param>
        public NorvelorDatabaseDriver(string server, string database, string username, string password, string driver)
        {
            this.Server = server;
            this.Database = database;
            this.Username = username;
            this.Password = password;
            this.Driver = driver;
        }

        /// <summary>
        /// Sends the query on standard input and returns standard output unchanged; there is no
        /// timeout and the exit code is ignored.
        /// </summary>
        public string Run(string query)
        {
            Process engineProcess = new Process();
            ProcessStartInfo processInfo = engineProcess.StartInfo;

            processInfo.FileName = "AlsaVex.exe";
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardInput = true;
            processInfo.ErrorDialog = true;
            processInfo.StandardOutputEncoding = Encoding.GetEncoding("UTF-8");

            // Each value is escaped and wrapped in double quotes so spaces and quotes stay within
            // one argument.
            processInfo.Arguments = "--UserID=\"" + escapeArgument(Username) +
                                    "\" --Password=\"" + escapeArgument(Password) +
                                    "\" --Server=\"" + escapeArgument(Server) +
                                    "\" --Database=\"" + escapeArgument(Database) +
                                    "\" --Driver=\"" + escapeArgument(Driver) +
                                    "\"";

            engineProcess.Start();
            StreamWriter sw = engineProcess.StandardInput;
            
            sw.WriteLine(query);
            
            //We have to close the writer to cause the end of stream
            sw.Close();

            // Standard output is read to the end before waiting for exit; waiting first can
            // deadlock once the child fills the pipe buffer.
            string result = engineProcess.StandardOutput.ReadToEnd();
            engineProcess.WaitForExit();
            engineProcess.Dispose();

            return result;
        }

        //Escapes quotes and the backslashes before them so a value stays inside its quoted argument
        private static string escapeArgument(string value)
        {
            // A null value becomes an empty quoted argument.
            if (value == null)
            {
                return "";
            }
            // Backslashes are doubled only before a quote or the end: a"b becomes a\"b, and a\
            // becomes a\\ so the closing quote stays unescaped.
            return Regex.Replace(value, @"(\\*)(""|\z)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Value == "\"" ? "\\\"" : ""));
        }
    }
}
