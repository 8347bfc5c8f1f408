/*
 * Returns the program's version number as a fixed string.
 */
using System;

namespace DalbeRio.Repositories
{
    public class Version
    {
        public static string getVersionNumber()
        {
            return "2.5.0.4";
        }
    }
}
