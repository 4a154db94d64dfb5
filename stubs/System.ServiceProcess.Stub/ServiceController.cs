// Stand-in for System.ServiceProcess.ServiceController (System.ServiceProcess.dll), whose Status
// throws NotImplementedException under Mono. It answers for a service hosted by mono-service on
// this machine (see MonoServiceHosts) and starts one with mono-service.
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        /// <summary>
        /// Running while a mono-service process hosts the service's program, else Stopped. A
        /// service with no program beside the caller throws, as for a service not installed.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                return MonoServiceHosts.IsHosted(Program()) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            string program = Program();
            if (MonoServiceHosts.IsHosted(program))
            {
                throw new InvalidOperationException("An instance of the service " + serviceName + " is already running.");
            }
            MonoServiceHosts.Start(program);
        }

        /// <summary>
        /// Waits until the service reaches the status, checking four times a second; throws
        /// TimeoutException when the time runs out first.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("The service " + serviceName + " did not reach " + desiredStatus + " in time.");
                }
                Thread.Sleep(250);
            }
        }

        private string Program()
        {
            string program = MonoServiceHosts.FindProgram(serviceName);
            if (program == null)
            {
                throw new InvalidOperationException("Service " + serviceName + " was not found on this computer.");
            }
            return program;
        }
    }
}
