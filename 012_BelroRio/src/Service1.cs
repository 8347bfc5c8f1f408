/*
 * Windows service that sets HTTP proxy use and an automatic updater from database settings. Unless
 * the updater is closing to install, it then starts periodic update checks, the service host, a
 * ten-minute host restart and a heartbeat. StartServiceHost is shared by startup and the restart
 * timer, and sh holds the latest service bus host so restarts and OnStop can close it.
 * DebugStartup runs the same start and stop path from a console.
 */
using System;
using System.Configuration.Install;
using System.ServiceModel;
using System.ServiceProcess;
using ApplicationDatabaseLibrary.Services;
using ServiceBusLibrary;
using SYMETROInterface;
using DalbeRio.Repositories;
using wyDay.Controls;
using Version = DalbeRio.Repositories.Version;

namespace BelroRio
{
    public partial class Service : ServiceBase
    {
        private ServiceHost sh;
        private Database database;
        /// <summary>
        /// Static because the static update handlers and timer callbacks use it; it is created in
        /// OnStart, so they must not run before then.
        /// </summary>
        private static AutomaticUpdaterBackend auBackend;


        public Service()
        {
            InitializeComponent();
            // Registers SYMETRO assembly resolution before any SYMETRO type is loaded, so this must stay
            // ahead of anything that touches the SYMETRO interface.
            SYMETRODllResolution.AddSYMETRODllResolution();
        }

        /// <summary>
        /// Lets an interactive process drive the same start and stop path the service control
        /// manager would, keeping it alive until a line is read.
        /// </summary>
        internal void DebugStartup(string[] args)
        {
            OnStart(args);
            Console.WriteLine("Service started");
            Console.ReadLine();
            OnStop();
            Console.WriteLine("Service stopped");

        }


        protected override void OnStart(string[] args)
        {
            Http.SetCipher();
            
            Console.WriteLine("Starting PRODUCTION service version " + Version.getVersionNumber());
            Console.WriteLine("Running with verbosity " + (Program.Verbose ? 1 : 0));
            auBackend = new AutomaticUpdaterBackend
            {
                GUID = "wondesims-norvelor",
                UpdateType = UpdateType.Automatic,
                ServiceName = "Norvelor comms service"
            };
            
            database = new Database();
            // Only the exact string "true" turns the proxy on; any other value turns it off.
            if (database.getSetting("proxy_used") == "true")
            {
                Http.useProxy(true);
                // With site_id ABC the arguments become -urlargs:"ABC" -proxy:"<proxy url>"; the
                // doubled quotes in the verbatim strings produce the literal quotes.
                auBackend.wyUpdateCommandline = @"-urlargs:""" + database.getSetting("site_id") + @""" -proxy:""" + Proxy.proxyUrl(database) + @"""";
            }
            else
            {
                Http.useProxy(false);
                auBackend.wyUpdateCommandline = @"-urlargs:""" + database.getSetting("site_id") + @"""";
            }

            auBackend.ReadyToBeInstalled += auBackend_ReadyToBeInstalled;
            auBackend.Initialize();
            auBackend.AppLoaded();

            // If the updater is shutting the app down to install, nothing else starts.
            if (!auBackend.ClosingForInstall)
            {
                checkUpdatesTimer();
                
                try {
                    StartServiceHost();

                    // 600000 ms is ten minutes; each tick closes and rebuilds the host through
                    // RestartServiceHostEvent.
                    var serviceHostRestartTimer = new System.Timers.Timer(600000);
                    serviceHostRestartTimer.Elapsed += RestartServiceHostEvent;
                    serviceHostRestartTimer.AutoReset = true;
                    serviceHostRestartTimer.Enabled = true;

                    new Heartbeat().startHeartbeatTimer();


                    //if running in console mode (directly executed not via service manager), wait for input
                    if (Environment.UserInteractive)
                    {
                        Console.WriteLine("Press ENTER to close");
                        Console.ReadLine();
                    }

                }
                catch (Exception except)
                {
                    // An exception from StartServiceHost lands here before the restart timer and
                    // heartbeat are created, so neither of them starts.
                    Logging.catchException(except);
                }


            }
        }

        /// <summary>
        /// Returns early when either setting is empty. It boots the service train only if at least
        /// one school exists, and opens the service bus listener into sh only when the AD setting
        /// is enabled.
        /// </summary>
        private void StartServiceHost()
        {
            var siteId = database.getSetting("site_id");
            var licenceKey = database.getSetting("site_licence_key");

            if (siteId == "" || licenceKey == "")
            {
                Logging.notice("norvelor coms service", "Wont start service train, no site id");
                return;
            }
            else
            {
                if(database.getSchoolsCount() > 0)
                {
                    new ServiceTrain().boot(siteId, licenceKey, Program.Verbose);
                }
            }

            var currentDirectory = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

             

            if (new SettingsService().AdSettingEnabled())
            {
                sh = new ServiceBus(licenceKey).Listen();
                Console.WriteLine("Started AD communications link");
            }
        }

        private void serviceBusFaulted(object sender, EventArgs e)
        {
            Console.WriteLine("Something went wrong starting the service bus");
        }


        private void RestartServiceHostEvent(object sender, EventArgs e)
        {
            // State is read before Close, so both log lines report the state from before the
            // close.
            String state = sh != null ? sh.State.ToString() : "Unknown";
            Console.WriteLine("Stopping service host, state:" + state);
            sh?.Close();
            StartServiceHost();
            Console.WriteLine("Restarted service host, state:" + state);
        }

        /// <summary>
        /// Installs only when the updater reports the update as ready to install; other states are
        /// ignored.
        /// </summary>
        private static void auBackend_ReadyToBeInstalled(object sender, EventArgs e)
            
        {
            if (auBackend.UpdateStepOn == UpdateStepOn.UpdateReadyToInstall)
            {
                Logging.notice("norvelor coms service", "Shutting down for updates");
                auBackend.InstallNow();
            }
        }


        private static void checkUpdatesTimer()
        {
            // 5 * 60000 ms = 300000 ms, five minutes; one check also runs immediately below.
            var timer = new System.Timers.Timer(5 * 60000);
           
            timer.Elapsed += CheckForUpdates;
            timer.AutoReset = true;
            timer.Enabled = true;

            runCheckForUpdates();
        }

        private static void CheckForUpdates(Object source, System.Timers.ElapsedEventArgs e)
        {

            runCheckForUpdates();

        }

        /// <summary>
        /// Nothing triggers a forced check, UpdateAvailable installs at once, and any other step
        /// waits for the next tick.
        /// </summary>
        private static void runCheckForUpdates()
        {
            Console.WriteLine("Checking for updates");
            if (auBackend.UpdateStepOn == UpdateStepOn.Nothing)
            {
                auBackend.ForceCheckForUpdate();
            }
            else if (auBackend.UpdateStepOn == UpdateStepOn.UpdateAvailable)
            {
                Console.WriteLine("Updates found, running install");
                auBackend.InstallNow();
            }
        }

        protected override void OnStop()
        {
            // sh stays null if no service bus listener was started.
            if (sh != null)
                sh.Close();
        }
    }
}
