/*
 * Stops, starts or restarts the Windows service named in getServiceController through
 * ServiceController. Each method creates a fresh controller and waits up to five seconds for the
 * target state. Any exception is logged through Logging.catchException and gives false; otherwise
 * the result is true.
 */
using System;
using System.ServiceProcess;

namespace DalbeRio.Repositories
{
    public class ServiceControl
    {
        
        public static bool Restart()
        {
            try
            {
                TimeSpan timeout = TimeSpan.FromSeconds(5);

                ServiceController service = getServiceController();

                // Stop's result is not checked: it returns true at once for a service already
                // stopping, and logs rather than throws its own failures, so this wait is what
                // throws, after five seconds, when the service has not stopped.
                Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                return true;
            }
            catch (Exception e)
            {
                Logging.catchException(e);
            }
            return false;
        }

        public static bool Stop()
        {
            try
            {
                TimeSpan timeout = TimeSpan.FromSeconds(5);

                ServiceController service = getServiceController();

                // StopPending counts as success without waiting, so true here does not mean the
                // service has finished stopping.
                if (service.Status.Equals(ServiceControllerStatus.Stopped) || service.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    return true;
                }
                
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                return true;
            }
            catch (Exception e)
            {
                Logging.catchException(e);
            }
            return false;
        }

        public static bool Start()
        {
            try
            {
                TimeSpan timeout = TimeSpan.FromSeconds(5);

                ServiceController service = getServiceController();

                // StartPending counts as success without waiting for Running.
                if (service.Status.Equals(ServiceControllerStatus.StartPending) || service.Status.Equals(ServiceControllerStatus.Running))
                {
                    return true;
                }

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                return true;
            }
            catch (Exception e)
            {
                Logging.catchException(e);
            }
            return false;
        }


        private static ServiceController getServiceController()
        {
            return new ServiceController("Renrator coms service");
        }

    }
}
