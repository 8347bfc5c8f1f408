/*
 * Runs the recovery service under the Service Control Manager or, when started interactively, as a
 * console process that keeps running until Enter is pressed and then stops it.
 */
using System;
using System.ServiceProcess;

namespace QuavoRix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new QuavoRix()
            };

            if (Environment.UserInteractive) {
                QuavoRix service = new QuavoRix();
                service.StartConsole(args);
                Console.WriteLine("Running service");
                // Blocks on console input so that the timers started above keep firing in this
                // process.
                Console.ReadLine();
                service.StopConsole();
            } else {
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
