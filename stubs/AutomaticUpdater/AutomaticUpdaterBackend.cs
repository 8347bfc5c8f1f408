// Stand-in for the wyDay automatic updater: a check never finds an update, so
// ReadyToBeInstalled is never raised and nothing is installed.
using System;

namespace wyDay.Controls
{
    public enum UpdateType { Automatic, CheckAndDownload, OnlyCheck, DoNothing }

    public enum UpdateStepOn { Nothing, Checking, DownloadingUpdate, ExtractingUpdate, UpdateAvailable, UpdateDownloaded, UpdateReadyToInstall }

    public class AutomaticUpdaterBackend
    {
        public string GUID { get; set; }
        public UpdateType UpdateType { get; set; }
        public string ServiceName { get; set; }
        public string wyUpdateCommandline { get; set; }
        public UpdateStepOn UpdateStepOn { get; private set; }
        public bool ClosingForInstall { get; private set; }

        public event EventHandler ReadyToBeInstalled;

        public void Initialize() { }

        public void AppLoaded() { }

        /// <summary>
        /// The check finishes before this returns and leaves UpdateStepOn at Nothing, whereas the
        /// wyDay backend checks in the background through wyUpdate.
        /// </summary>
        public bool ForceCheckForUpdate()
        {
            UpdateStepOn = UpdateStepOn.Checking;
            Console.WriteLine("Updater: no update found");
            UpdateStepOn = UpdateStepOn.Nothing;
            return true;
        }

        public void InstallNow() { }
    }
}
