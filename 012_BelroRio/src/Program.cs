/*
 * Entry point that picks the hosting mode: interactive sessions run the service in the console
 * through DebugStartup, and otherwise the service control manager runs it.
 */
using System;
using System.Linq;
using System.ServiceProcess;

namespace BelroRio
{
    static class Program
    {
        public static bool Verbose { get; set; }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Any casing of --verbose sets the flag that OnStart later reads.
            if (args.Any(arg => arg.ToLower() == "--verbose"))
                Verbose = true;

            if(Environment.UserInteractive)
            {
                Service debugging = new Service();
                debugging.DebugStartup(args);
                return;
            }

            ServiceBase.Run(new Service());
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static void SetVerboseMode()
        {
            Verbose = true;
        }
    }
}
