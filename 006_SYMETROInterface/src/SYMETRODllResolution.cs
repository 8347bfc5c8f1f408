using System;
using System.IO;
using System.Reflection;

namespace SYMETROInterface
{
    public class SYMETRODllResolution
    {
        private static bool added;

        /// <summary>
        /// Lets the SYMETRO assemblies load from the SYMETRO .NET folder when they are not beside
        /// the program. Adding it more than once has no further effect.
        /// </summary>
        public static void AddSYMETRODllResolution()
        {
            if (added)
            {
                return;
            }
            added = true;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromSYMETRODirectory;
        }

        /// <summary>
        /// Looks for "name.dll" in the folder SYMETROLocation finds; null (not found) when there is
        /// no such folder or file.
        /// </summary>
        private static Assembly ResolveFromSYMETRODirectory(object sender, ResolveEventArgs args)
        {
            string directory = SYMETROLocation.SYMETRODotNetDirectory;
            if (directory == "")
            {
                return null;
            }

            string file = Path.Combine(directory, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
