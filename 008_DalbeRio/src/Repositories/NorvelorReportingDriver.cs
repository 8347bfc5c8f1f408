/*
 * Runs the external BelmeBex.exe engine with one command on standard input and parses its whole
 * standard output, read as ISO-8859-1, into an XmlDocument.
 */
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using DalbeRio.Exceptions;

namespace DalbeRio.Repositories
{
    public class NorvelorReportingDriver
    {
        public static XmlDocument run(string command)
        {
            Process engineProcess = new Process
            {
                StartInfo =
                {
                    FileName = "BelmeBex.exe",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    ErrorDialog = true,
                    StandardOutputEncoding = Encoding.GetEncoding("ISO-8859-1")

                }
            };

            engineProcess.Start();
            StreamWriter sw = engineProcess.StandardInput;

            //flush and close all input
            sw.WriteLine(command);
            // Closing stdin gives the engine end of input; its output is then read to the end
            // before waiting for exit. Output that is not well-formed XML makes the InnerXml
            // setter throw to the caller.
            sw.Close();
            string result = engineProcess.StandardOutput.ReadToEnd();
            engineProcess.WaitForExit();
            engineProcess.Dispose();


           
            return new XmlDocument { InnerXml = result };
        }
    }
}
