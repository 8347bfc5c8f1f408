/*
 * Watches another Windows service and restarts it, driven by two repeating timers that OnStart
 * creates. Every 30 seconds the status timer restarts the watched service if it is neither running
 * nor starting or stopping. Every five minutes the restart timer posts the stored site_id to a
 * remote endpoint and restarts the service when the reply body is exactly YES. Both paths share
 * the static restart routine, which logs failures to an error-tracking client instead of throwing.
 */
using System;
using System.Collections.Specialized;
using System.ServiceProcess;
using System.Timers;
using DalbeRio.Repositories;

namespace QuavoRix
{
    public class QuavoRix : ServiceBase
    {
        /// <summary>
        /// Fires every 30 seconds to check the watched service's state.
        /// </summary>
        private System.Timers.Timer statusCheckTimer;
        /// <summary>
        /// Fires every five minutes to ask the remote endpoint whether a restart is wanted.
        /// </summary>
        private System.Timers.Timer restartCheckTimer;
        private System.ComponentModel.IContainer components;

        public QuavoRix()
        {
            InitializeComponent();
        }

        public void StartConsole(string[] args)
        {
            OnStart(args);
        }

        public void StopConsole()
        {
            Stop();
        }

        protected override void OnStart(string[] args)
        {
            // Called before either timer is enabled, so it always runs before any Http.Post made
            // by the restart check.
            Http.SetCipher();
            this.statusCheckTimer = new Timer(30000);
            this.statusCheckTimer.Elapsed += new ElapsedEventHandler(QuavoRix.checkServiceStatus);
            this.statusCheckTimer.AutoReset = true;
            this.statusCheckTimer.Enabled = true;

            // 60000 * 5 ms is 300000 ms, which is five minutes between remote restart checks.
            this.restartCheckTimer = new Timer(60000 * 5);
            this.restartCheckTimer.Elapsed += new ElapsedEventHandler(QuavoRix.checkPendingRestart);
            this.restartCheckTimer.AutoReset = true;
            this.restartCheckTimer.Enabled = true;
        }

        private static void runCheckPendingRestart()
        {
            Console.WriteLine("Checking for pending restarts");
            Database database = new Database();
            NameValueCollection vals = new System.Collections.Specialized.NameValueCollection();
            vals.Set("site_id", database.getSetting("site_id"));
            Http.Response response = Http.Post("restart", vals);
            // Any reply other than a successful response whose body is exactly YES counts as no
            // restart, including a failed request.
            if (response.successful() && response.body() == "YES") {
                Console.WriteLine("Restart requested");
                restart();
            } else {
                Console.WriteLine("Restart not requested");
            }
        }

        private static void checkPendingRestart(object source, ElapsedEventArgs e) {
            runCheckPendingRestart();
        }

        private static void checkServiceStatus(object source, ElapsedEventArgs e)
        {
            using (var controller = new ServiceController("Norvelor comms service")) {
                // The StartPending and StopPending states are skipped so that a transition already
                // under way is not interrupted. Stopped, Paused and the other states trigger a
                // restart.
                if (controller.Status != ServiceControllerStatus.Running &&
                        controller.Status != ServiceControllerStatus.StopPending &&
                        controller.Status != ServiceControllerStatus.StartPending) {
                    restart();
                }
            }
        }

        private static void restart()
        {
            var controller = new ServiceController("Norvelor comms service");
            Console.WriteLine("Restarting service");
            try {
                TimeSpan timeout = TimeSpan.FromMinutes(5);
                // Only a running service is stopped first. Any other state goes straight to Start,
                // and each transition waits up to five minutes.
                if (controller.Status == ServiceControllerStatus.Running) {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
            } catch(Exception ex) {
                // Failures from Stop, Start or a WaitForStatus timeout are logged here rather than
                // thrown out of the timer callback.
                logException(ex);
            } finally {
                controller.Dispose();
            }
        }

        private static void logException(Exception e)
        {
            var bugsnag = new Bugsnag.Clients.BaseClient("YOUR_BUGSNAG_API_KEY");
            var meta = new Bugsnag.Metadata();
            meta.AddToTab("service", "Renrator recovery service");
            bugsnag.NotifyAsync(e, meta);
        }

        protected override void OnStop()
        {
            this.statusCheckTimer.Close();
            // The restart timer is closed only if OnStart created it.
            if (this.restartCheckTimer != null) {
                this.restartCheckTimer.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets the ServiceName the base class
        /// uses.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
