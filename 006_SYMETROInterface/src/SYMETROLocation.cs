using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace SYMETROInterface
{
    /// <summary>
    /// Finds the SYMETRO installation folders and database connection from INI files. Every property
    /// returns an empty string rather than throwing.
    /// </summary>
    public class SYMETROLocation
    {
        /// <summary>
        /// Win32 call that reads one key from an INI file, copying the given default (here empty)
        /// when the key or file is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(String section, String key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Get SYMETRO.NET database server. If error then return empty string.
        /// </summary>
        public static string SYMETROServer
        {
            get
            {
                string retVal = "";

                try
                {
                    StringBuilder temp = new StringBuilder(255);
                    // Depends on SYMETRODirectory. When that is empty, the path is just
                    // "CONNECT.INI".
                    string fileName = Path.Combine(SYMETRODirectory, "CONNECT.INI");
                    if (File.Exists(fileName))
                    {
                        GetPrivateProfileString("SYMETROConnection", "ServerName", "", temp, 255, fileName);
                        // An empty value is treated the same as a missing one and falls through to
                        // the empty result.
                        if (!String.IsNullOrEmpty(temp.ToString()))
                        {
                            return temp.ToString();
                        }
                    }
                }
                catch
                {

                }

                return retVal;
            }
        }

        /// <summary>
        /// Get SYMETRO.NET database name. If error then return empty string.
        /// </summary>
        public static string SYMETRODatabase
        {
            get
            {
                string retVal = "";

                try
                {
                    StringBuilder temp = new StringBuilder(255);
                    // Same file and fallback rules as SYMETROServer, reading DatabaseName instead of
                    // ServerName.
                    string fileName = Path.Combine(SYMETRODirectory, "CONNECT.INI");
                    if (File.Exists(fileName))
                    {
                        GetPrivateProfileString("SYMETROConnection", "DatabaseName", "", temp, 255, fileName);
                        if (!String.IsNullOrEmpty(temp.ToString()))
                        {
                            return temp.ToString();
                        }
                    }
                }
                catch
                {

                }

                return retVal;
            }
        }

        /// <summary>
        /// This is functions is used to retrieve Dot Net installation folder name. If error then return empty string.
        /// </summary>
        public static string SYMETRODotNetDirectory
        {
            get
            {
                string retVal = "";

                try
                {
                    StringBuilder temp = new StringBuilder(255);
                    // SYMETRO.INI is read from the Windows folder. Its Setup section also supplies
                    // SYMETRODirectory.
                    string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SYMETRO.INI");
                    if (File.Exists(fileName))
                    {
                        GetPrivateProfileString("Setup", "SYMETRODotNetDirectory", "", temp, 255, fileName);
                        if (!String.IsNullOrEmpty(temp.ToString()))
                        {
                            return temp.ToString();
                        }
                    }
                }
                catch
                {

                }

                return retVal;
            }
        }

        /// <summary>
        /// This is functions is used to retrieve SYMETRO folder name.. If error then return empty string.
        /// </summary>
        public static string SYMETRODirectory
        {
            get
            {
                string retVal = "";

                try
                {
                    StringBuilder temp = new StringBuilder(255);
                    // Same lookup as SYMETRODotNetDirectory with a different key. SYMETROServer and
                    // SYMETRODatabase build their paths on this value.
                    string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SYMETRO.INI");
                    if (File.Exists(fileName))
                    {
                        GetPrivateProfileString("Setup", "SYMETRODirectory", "", temp, 255, fileName);
                        if (!String.IsNullOrEmpty(temp.ToString()))
                        {
                            return temp.ToString();
                        }
                    }
                }
                catch
                {

                }

                return retVal;
            }
        }
    }
}
